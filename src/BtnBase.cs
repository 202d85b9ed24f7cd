/*
 * Base button whose virtual DoAction does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class BtnBase : MonoBehaviour {
	
	public virtual void DoAction()
	{
		
	}
	
}
