/*
 * Empty component whose only effect is to require a UIPanel on its GameObject.
 */
using UnityEngine;

[RequireComponent( typeof( UIPanel ) )]
public class SettingActivateGeneral : MonoBehaviour
{
}
