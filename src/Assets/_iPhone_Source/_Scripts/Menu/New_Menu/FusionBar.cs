/*
 * Shows a fusion level as two sliders and an "n/5" label. Setting Level or CurrentLevel redraws
 * both sliders and the label.
 */
using UnityEngine;

public class FusionBar : MonoBehaviour 
{	
	UISprite[] 	m_items;
	int 		m_count;

	int			m_level;
	int			m_currentLevel;
	
	public UISlider m_slider;
	public UISlider m_uncommitted;
	public UILabel m_levelLabel;

	void Awake() 
	{ 
		m_items = this.gameObject.GetComponentsInChildren<UISprite>(); 
		m_count = m_items.Length; 
	}

	public int Count { get { return 5; } }

	public int Level
	{
		get { return m_level; }
		set
		{ 
			m_level = value;
			Display ();
		} 
	}

	public int CurrentLevel
	{
		get { return m_currentLevel; }
		set {

			m_currentLevel = value;
			Display();
		}
	}

	private void Display()
	{

		if(m_slider != null)
		{
			// Levels 0, 4 and 5 fill linearly (0, 0.8, 1.0), while levels 1 to 3 use fixed
			// fractions. Any other level leaves the slider unchanged.
			switch(Level)
			{
			case 0:
			case 4:
			case 5:
				m_slider.value = Level / 5.0f;
				break;
				
			case 1:
				m_slider.value = 0.17f;
				break;
				
			case 2:
				m_slider.value = 0.37f;
				break;
				
			case 3:
				m_slider.value = 0.58f;
				break;
			}
		}
		
		if(m_uncommitted != null)
		{
			switch(CurrentLevel)
			{
			case 0:
			case 4:
			case 5:
				m_uncommitted.value = CurrentLevel / 5.0f;
				break;
				
			case 1:
				m_uncommitted.value = 0.17f;
				break;
				
			case 2:
				m_uncommitted.value = 0.37f;
				break;
				
			case 3:
				m_uncommitted.value = 0.58f;
				break;
			}
		}
		
		// The denominator is Count, which is always 5; e.g. a CurrentLevel of 3 shows "3/5".
		m_levelLabel.text = CurrentLevel + "/" + Count;
	}
}
