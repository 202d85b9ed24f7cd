/*
 * Builds a fixed grid of car cells cloned from a prototype cell, then fills it one page at a time
 * from CarData.AllCarData. The cells are created once in Awake. Each page change resets and hides
 * every cell, then activates only as many cells as there are cars on that page.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICarContainerController : MonoBehaviour
{
	#region Unity inspector members
	
	/// <summary>
	/// This is the prototype: it is cloned for every cell, hidden on enable, and its
	/// ConnectedCarData is the value each cell is reset to.
	/// </summary>
	[SerializeField] private UICarContainer m_uiccPrefab;
	[SerializeField] private int m_iSpacingX = 134;
	[SerializeField] private int m_iSpacingY = -134;	
	[SerializeField] private int m_iCountX = 6;
	[SerializeField] private int m_iCountY = 3;

	#endregion

	#region Members

	/// <summary>
	/// This is the index of the next free cell while a page is being filled.
	/// </summary>
	private int m_iCount;
	private int m_iCurrentPage;
	private List<UICarContainer> m_liCarContainers;

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		createContainerElements();
	}

	private void OnEnable()
	{
		// The prototype is hidden so that only the clones appear in the grid.
		m_uiccPrefab.gameObject.SetActive(false);		

		// update the scroll bar
		onPageChange(m_iCurrentPage);
	}

	#endregion

	#region init

	/// <summary>
	/// Creates the container elements.
	/// </summary>
	private void createContainerElements()
	{
		if (m_liCarContainers == null)
		{
			m_liCarContainers = new List<UICarContainer>();
		}

		// create grid
		for (int y = 0; y < m_iCountY; y++)
		{
			for (int x = 0; x < m_iCountX; x++)
			{
				Vector3 v3NextPos = m_uiccPrefab.transform.position;
				// Offsets are added to the prototype's world position. With the defaults, x=2 and
				// y=1 give +268 on x and -134 on y.
				v3NextPos.x += x * m_iSpacingX;
				v3NextPos.y += y * m_iSpacingY;

				UICarContainer uicc = (GameObject.Instantiate(m_uiccPrefab.gameObject, v3NextPos, Quaternion.identity) as GameObject).GetComponent<UICarContainer>();
				uicc.transform.parent = m_uiccPrefab.transform.parent;

				m_liCarContainers.Add(uicc);
			}
		}
	}

	#endregion

	#region Methods

	private void resetContainer()
	{
		m_iCount = 0;

		foreach (UICarContainer uicc in m_liCarContainers)
		{
			uicc.ConnectedCarData = m_uiccPrefab.ConnectedCarData;
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// The order matters: resetting and hiding every cell first means that cells left unused on a
	/// short page stay hidden with the prototype's data.
	/// </summary>
	private void onPageChange(int value)
	{
		m_iCurrentPage = value;

		resetContainer();
		activateContainerElements(false);
		loadCarData(value);
	}

	private void activateContainerElements(bool active)
	{
		foreach (UICarContainer uicc in m_liCarContainers)
		{
			uicc.gameObject.SetActive(active);
		}
	}	

	private void loadCarData(int page)
	{
		int maxCar = CarData.AllCarData.Length;
		int containerCount = m_iCountX * m_iCountY;

		// With 18 cells per page and 20 cars, page 1 runs from 18 up to 36, which is clamped to
		// 20, so it fills two cells. A page past the end shows nothing.
		int startValue = page * containerCount;
		int endValue = startValue + containerCount;
		endValue = maxCar < endValue ? maxCar : endValue;

		for (int i=startValue; i<endValue;++i)
		{
			elementLoaded(CarData.AllCarData[i]);
		}
	}

	private void elementLoaded(CarData data)
	{
		// This guard stops more cars than cells from indexing past the list.
		if (m_iCount < m_iCountX * m_iCountY)
		{
			UICarContainer uicc = m_liCarContainers[m_iCount];
			uicc.gameObject.SetActive(true);
			uicc.ConnectedCarData = data;
			m_iCount++;
		}
	}

	#endregion
}
