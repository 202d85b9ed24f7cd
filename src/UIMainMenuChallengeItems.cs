/*
 * Holds references to two challenge items for other components to reach.
 */
using UnityEngine;

public class UIMainMenuChallengeItems : MonoBehaviour {

    public UIChallengeItem ChallengeItem00;
    public UIChallengeItem ChallengeItem01;

}
