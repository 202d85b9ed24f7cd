/*
 * Integer stepper whose left and right buttons move Value by one within MinValue and MaxValue,
 * showing it as value and maximum, e.g. "3|12", and calling the registered delegate after each
 * change.
 */
using UnityEngine;

public class UIIntSelector : MonoBehaviour {
	
	public delegate void OnValueChange( int value );
	
	[SerializeField]
	private SpriteText m_stIntSelectorField; 
	private int m_iValue;
	public int Value{
		get{
			return m_iValue;
		}
		set{
			m_iValue = value;
			// Setting Value directly neither checks the bounds nor calls the delegate; only button
			// presses do.
			m_stIntSelectorField.Text = m_iValue + "|" + m_iMaxValue;
		}
	}
	
	private int m_iMaxValue;
	public int MaxValue{ 
		get{
			return m_iMaxValue;
		}
		set{ 
			m_iMaxValue = value;
			m_stIntSelectorField.Text = m_iValue + "|" + m_iMaxValue;
		}
	}
	public int MinValue { get; set; }
	
	[SerializeField]
	private UIButton m_btnIntSelectorLeft;
	[SerializeField]
	private UIButton m_btnIntSelectorRight;
	
	
	private OnValueChange m_onValueChangedDelegate;
	
	private void Awake() {
		// MaxValue is set before Value so the label already reads "0|12".
		MaxValue = 12;
		MinValue = 0;
		
		Value = MinValue;
		m_btnIntSelectorLeft.scriptWithMethodToInvoke = this;
		m_btnIntSelectorLeft.methodToInvoke = "onBtnLeft";
		m_btnIntSelectorRight.scriptWithMethodToInvoke = this;
		m_btnIntSelectorRight.methodToInvoke = "onBtnRight";
	}
	
	public void SetValueChangedDelegate( OnValueChange del ) {
		// Assignment replaces any earlier delegate, whereas removal uses -=.
		m_onValueChangedDelegate = del;
	}
	
	public void RemoveValueChangedDelegate( OnValueChange del ) {
		m_onValueChangedDelegate -= del;
	}
	
	private void onBtnLeft() {
		// At the bound the press is ignored and no delegate is called.
		if( Value-1 >= MinValue ) {
			Value--;
			if( m_onValueChangedDelegate != null ) {
				m_onValueChangedDelegate(Value);
			}
		}
	}
	
	private void onBtnRight() {
		if( Value+1 <= MaxValue ) {
			Value++;
			if( m_onValueChangedDelegate != null ) {
				m_onValueChangedDelegate(Value);
			}
		}
	}
}
