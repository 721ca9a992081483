/*
 * Runs a tug-of-war between a hero wand and an enemy wand. Tapping a button charges the hero bar
 * with that button's color. The enemy charges itself from a random color list, either early or
 * after a delay. Each frame, the enemy logic runs first; then the point where the two bolts meet
 * slides away from whichever side has charge. The enemy fields at the end of the class are shared
 * by the coroutine and EnemyUpdate.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class MagicFightProtoA : MonoBehaviourBase
{
	public GameObject[] buttons;
	private MagicColor[] buttonMagicColor;
	private MagicColor[] enemyButtonMagicColor;
	
	public WandBarProto heroWandBar;
	public WandBarProto enemyWandBar;
	
	public GameObject heroBolt;
	public GameObject enemyBolt;
	public Transform sparks;
	
	private Vector3 heroBoltStartP;
	private Vector3 enemyBoltStartP;
	
	public float boltWidthMax = 100.0F;
	private float boltCenter = 0.5F;
	public float boltBaseRate = 0.2F;
	
	public float chargeEarlyChance = 0.5F;
	public float chargeEarlyThreshold = 0.2F;
	public float chargeLateDelay = 0.2F;
	public float chargeInitDelay = 0.2F;

	void Start ()
	{
		buttonMagicColor = new MagicColor[buttons.Length];
		enemyButtonMagicColor = new MagicColor[buttons.Length];
		
		for(int i = 0; i < buttons.Length; i++)
		{
			// Colors come from each button's sprite definition name. Any other name leaves the
			// enum's default value.
			switch(buttons[i].GetComponent<tk2dSprite>().GetCurrentSpriteDef().name)
			{
			case "ButtonFire":
				buttonMagicColor[i] = MagicColor.Red;
				break;
			case "ButtonElectric":
				buttonMagicColor[i] = MagicColor.Yellow;
				break;
			case "ButtonLife":
				buttonMagicColor[i] = MagicColor.Green;
				break;
			case "ButtonIce":
				buttonMagicColor[i] = MagicColor.Blue;
				break;
			default:
				break;
			}
		}
				
		for(int i = 0; i < enemyButtonMagicColor.Length; i++)
		{
			// Random.Range on ints excludes the upper bound, so each enemy color is one of the
			// enum values 0 to 3.
			enemyButtonMagicColor[i] = (MagicColor)Random.Range(0, 4);
		}
		
		StartCoroutine(EnemyWaitAndCharge(chargeInitDelay));
		
		// Start positions are read once, and BoltUpdate measures every later frame from them.
		heroBoltStartP = heroBolt.transform.localPosition;
		enemyBoltStartP = enemyBolt.transform.localPosition;
	}

	void OnEnable()
	{
		EasyTouch.On_SimpleTap += On_Tap;
	}
  
	private void UnsubscribeEvent()
	{
		EasyTouch.On_SimpleTap -= On_Tap;
	}
  
	void OnDisable()
	{ 
		UnsubscribeEvent();
	}
  
	/// <summary>
	/// Unsubscribing in both OnDisable and OnDestroy is harmless, because removing a handler that
	/// is not attached leaves the event unchanged.
	/// </summary>
	void OnDestroy()
	{
		UnsubscribeEvent();
	}
	
	private void On_Tap(Gesture gesture)
	{
		int pressedButtonIndex = -1;
		for(int i = 0; i < buttons.Length; i++)
		{
			if(gesture.pickObject == buttons[i])
			{
				pressedButtonIndex = i;
				break;
			}
		}
		
		// Taps on anything other than a listed button are ignored.
		if(pressedButtonIndex == -1)
		{
			return;
		}
		
		heroWandBar.Recharge(buttonMagicColor[pressedButtonIndex], 1.0F);
		heroBolt.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(buttonMagicColor[pressedButtonIndex]);
	
		// Deactivating the button takes it out of play after its one charge.
		buttons[pressedButtonIndex].SetActive(false);
	}
	
	void Update()
	{
		EnemyUpdate();
		
		BoltUpdate();
	}
	
	private void BoltUpdate()
	{
		if(heroWandBar.Charge > 0)
		{
			// When both sides have charge, the two moves cancel. With only the hero charged at the
			// default 0.2 rate, boltCenter goes from 0.5 to 0.7 in one second.
			boltCenter += boltBaseRate * Time.deltaTime;
		}
		if(enemyWandBar.Charge > 0)
		{
			boltCenter -= boltBaseRate * Time.deltaTime;
		}
		
		// Vector3.Lerp clamps its factor to 0..1, so the meeting point stays between the two start
		// points even if boltCenter leaves that range.
		Vector3 endCenter =  Vector3.Lerp(heroBoltStartP, enemyBoltStartP, boltCenter);
		Transform heroBoltTransform = heroBolt.transform;
		Transform enemyBoltTransform = enemyBolt.transform;
		
		// Each bolt is centered halfway between its start and the meeting point. It is stretched
		// along x to that distance minus 1.
		heroBoltTransform.localPosition = Vector3.Lerp(heroBoltStartP, endCenter, 0.5F);
		heroBoltTransform.localScale = new Vector3(Mathf.Abs(heroBoltStartP.x - endCenter.x) - 1.0F, 2.0F, 2.0F);
		
		enemyBoltTransform.localPosition = Vector3.Lerp(enemyBoltStartP, endCenter, 0.5F);
		enemyBoltTransform.localScale = new Vector3(Mathf.Abs(enemyBoltStartP.x - endCenter.x) - 1.0F, 2.0F, 2.0F);
		
		Vector3 sparksPosition = sparks.position;
		sparks.position = new Vector3(endCenter.x, sparksPosition.y, sparksPosition.z);
	}
	
	IEnumerator EnemyWaitAndCharge(float delay)
	{
		enemyWaiting = true;
		// enemyWaiting is set before the yield, so EnemyUpdate starts no second coroutine during
		// the delay.
		yield return(new WaitForSeconds(delay));
		enemyWaiting = false;
		
		EnemyCharge();
	}
	
	private void EnemyCharge()
	{
		enemyWandBar.Recharge(enemyButtonMagicColor[enemyButtonIndex], 1.0F);
		enemyBolt.GetComponent<Renderer>().material.color = SingletonPersistent<Constants>.Instance.GetMagicColor(enemyButtonMagicColor[enemyButtonIndex]);
	
		// Each charge decides anew how the next one comes. It is either early, as soon as the bar
		// drops below chargeEarlyThreshold, or late, after the bar empties plus chargeLateDelay.
		isChargeEarly = Random.Range(0.0F, 1.0F) < chargeEarlyChance;
		enemyButtonIndex += 1;
	}
	
	void EnemyUpdate()
	{
		if(enemyWaiting)
		{
			return;
		}
		
		// The enemy stops once every color in its list has been used.
		if(enemyButtonIndex >= enemyButtonMagicColor.Length)
		{
			return;
		}
		
		if(isChargeEarly)
		{
			if(enemyWandBar.Charge < chargeEarlyThreshold)
			{
				EnemyCharge();
			}
		}
		else
		{
			if(enemyWandBar.Charge <= 0)
			{
				StartCoroutine(EnemyWaitAndCharge(chargeLateDelay));
			}
		}
	}
	
	private bool isChargeEarly;
	private int enemyButtonIndex = 0;
	private bool enemyWaiting = false;
	
	void OnGUI()
	{
		if(GUILayout.Button("Restart"))
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}
	}
}
