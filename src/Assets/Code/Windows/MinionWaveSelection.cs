using System.Collections.Generic;
using UnityEngine;

// The PvP window between waves: from the battle's minion deck the player picks the minions to send in the next
// wave (a tap on a minion puts it in the wave or takes it out), then taps Ready, or the pause runs out.
public class MinionWaveSelection : CWindow
{
	public static MinionWaveSelection s_minionWaveSelection = null;

	public UILabel m_waveLabel;
	public UIButton m_minionTemplate;

	private int m_waveNum = 0;
	private List<CActiveMinionItem> m_selected = new List<CActiveMinionItem>();
	private List<UIButton> m_entries = new List<UIButton>();

	// Over the running battle, which it leaves shown.
	public override eWindowType WindowType { get { return eWindowType.kOverlay; } set { } }

	public int WaveNum
	{
		get { return m_waveNum; }
		set
		{
			m_waveNum = value;
			BridafenGameBoard.s_gameBoard.m_minionWaveNumber = value;
			if (m_waveLabel != null)
			{
				m_waveLabel.text = "Wave " + m_waveNum;
			}
		}
	}

	// How many minions the wave takes: the wave's slots, or the whole deck when it is smaller.
	private int Capacity
	{
		get
		{
			List<CActiveMinionItem[]> waves = BridafenGlobalVariables.s_globalVariables.Player.m_minionWaves;
			int slots = waves.Count > 0 ? waves[0].Length : 0;
			return Mathf.Min(slots, BridafenGameBoard.s_gameBoard.m_minionDeck.Count);
		}
	}

	public override void Awake()
	{
		base.Awake();
		s_minionWaveSelection = this;
	}

	public override void OnOpen()
	{
		base.OnOpen();
		m_selected.Clear();
		WaveNum = m_waveNum;
		Refresh();
	}

	public int SelectedMinionCount()
	{
		return m_selected.Count;
	}

	public bool AllMinionsSet()
	{
		return m_selected.Count >= Capacity;
	}

	public void MinionClicked(int index)
	{
		List<CActiveMinionItem> deck = BridafenGameBoard.s_gameBoard.m_minionDeck;
		if (index < 0 || index >= deck.Count)
		{
			return;
		}
		if (m_selected.Contains(deck[index]))
		{
			m_selected.Remove(deck[index]);
		}
		else if (m_selected.Count < Capacity)
		{
			m_selected.Add(deck[index]);
		}
		Refresh();
	}

	// Ready before the pause runs out: the board does the same when it does.
	public void ReadyClicked()
	{
		BridafenGameBoard board = BridafenGameBoard.s_gameBoard;
		if (board.m_minionWavesReady)
		{
			return;
		}
		BattleSelectionDone();
		CloseWindow();
		MinionWaveReadyMessage.Send();
		board.m_minionWavesReady = true;
		BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
	}

	// The picked minions become the board's next minion wave, one a second.
	public void BattleSelectionDone()
	{
		List<MinionPosition> wave = new List<MinionPosition>();
		for (int i = 0; i < m_selected.Count; i++)
		{
			MinionPosition position = new MinionPosition();
			position.m_minion = m_selected[i];
			position.m_offset = (FixedPoint)i;
			position.m_released = false;
			wave.Add(position);
		}
		BridafenGameBoard.s_gameBoard.m_minionWaves.Clear();
		BridafenGameBoard.s_gameBoard.m_minionWaves.AddWave(wave);
	}

	// One entry per deck minion, marked when it is in the wave.
	private void Refresh()
	{
		List<CActiveMinionItem> deck = BridafenGameBoard.s_gameBoard.m_minionDeck;
		while (m_entries.Count < deck.Count && m_minionTemplate != null)
		{
			UIButton entry = m_entries.Count == 0 ? m_minionTemplate : CUtilFunctions.InstantiateSharedParent(m_minionTemplate.gameObject).GetComponent<UIButton>();
			int index = m_entries.Count;
			entry.name = "Minion" + index;
			entry.onClick = new List<EventDelegate>();
			EventDelegate.Add(entry.onClick, () => MinionClicked(index));
			if (entry.GetComponentInChildren<UILabel>() == null)
			{
				entry.gameObject.AddComponent<UILabel>();
			}
			m_entries.Add(entry);
		}
		for (int i = 0; i < m_entries.Count; i++)
		{
			bool shown = i < deck.Count;
			m_entries[i].gameObject.SetActive(shown);
			if (shown)
			{
				CMinionItem minion = deck[i].MinionItem;
				string name = minion != null && minion.m_data != null ? minion.m_data.m_displayName : string.Empty;
				m_entries[i].GetComponentInChildren<UILabel>().text = m_selected.Contains(deck[i]) ? "[x] " + name : name;
			}
		}
		UIGrid grid = m_minionTemplate != null ? NGUITools.FindInParents<UIGrid>(m_minionTemplate.gameObject) : null;
		if (grid != null)
		{
			grid.Reposition();
		}
	}
}
