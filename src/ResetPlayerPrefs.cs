/*
 * Declares a component with no members, so adding it adds no behaviour.
 */
using UnityEngine;

public class ResetPlayerPrefs : MonoBehaviour {
}
