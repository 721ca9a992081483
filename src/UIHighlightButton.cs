/*
 * Declares an empty component with no behaviour beyond MonoBehaviourBase.
 */
using UnityEngine;

public class UIHighlightButton : MonoBehaviourBase {
}
