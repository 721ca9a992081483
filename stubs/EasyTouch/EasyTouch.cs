// Stand-in for EasyTouch: the touch service component. Its touch events come with the drawing.
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
	public static EasyTouch instance;

	public LayerMask pickableLayers = -1;

	void Awake()
	{
		instance = this;
	}
}
