/*
 * Drives a computer-controlled duelist. While the fight manager reports a fight, it waits
 * 1/buttonCheckFrequency seconds (0.2 at the default of 5) and picks a random button. If that
 * button is charged, it fires the spell, attacks with the returned charge, plays a pitched sound
 * and switches the character's color to the button's color. The character passed to StartFight
 * must already have its buttons.
 */
using UnityEngine;
using System.Collections;
using System;

public class DuelCharacterAI : MonoBehaviourBase {
    DuelCharacter character;
    public float buttonCheckFrequency = 5;
    public float buttonPressTime = 0.5f;
    public float audioPitch = 2;
    public float audioVolume = 0.2f;

    public void StartFight(DuelCharacter sourceCharacter) {
        character = sourceCharacter;
        StartCoroutine(EnemyUpdate());
    }

    IEnumerator EnemyUpdate() {
        while (MagicFightManager.Instance.IsFighting) {
            yield return new WaitForSeconds(1 / buttonCheckFrequency);

            int selectedButtonId = UnityEngine.Random.Range(0, character.buttons.Length);
            SpellGemButton button = character.buttons[selectedButtonId];
            if (button.IsCharged) {
                // A charge of zero or less means nothing is fired, but the press pause below still
                // applies.
                float magicCharge = button.ActivateSpell();
                if (magicCharge > 0) {
                    character.Attack(magicCharge);
                    var audioObject = AudioController.Play("Thunder Clap", audioVolume, 0, 0);
                    // The play call may return null, so the pitch is set only when an audio object
                    // came back.
                    if (audioObject != null) {
                        audioObject.GetComponent<AudioSource>().pitch = audioPitch;
                    }
                    character.MagicColorId = button.MagicColor;
                }

                // After any charged button, the next check waits this extra time on top of the
                // regular interval.
                yield return new WaitForSeconds(buttonPressTime);
            }
        }
    }
}
