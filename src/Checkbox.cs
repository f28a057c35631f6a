/*
 * Keeps two objects in sync with a checked flag. The setter stores the value and toggles both
 * objects, and Start applies the serialized initial value.
 */
using UnityEngine;

public class Checkbox : MonoBehaviour
{
	public GameObject objectUnchecked;
	public GameObject objectChecked;
	
	[SerializeField] private bool m_checked = false;
	
	public bool Checked
	{
		get
		{
			return m_checked;
		}
		
		set
		{
			SetChecked(value);
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		UpdateState();
	}
	
	void UpdateState()
	{
		if (objectUnchecked != null)
		{
			objectUnchecked.SetActive(!m_checked);
		}

		if (objectChecked != null)
		{
			objectChecked.SetActive(m_checked);
		}

	}
	
	void SetChecked(bool value)
	{
		m_checked = value;
		UpdateState();
	}
}
