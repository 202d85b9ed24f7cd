/*
 * Builds a multi-line profile statistics text each time the object is enabled, pairing each
 * localized label with a value from Statistics. Time values are formatted in hours, and counters
 * are appended as plain numbers.
 */
using UnityEngine;
using System;
using System.Text;

/// <summary>
/// The required SpriteText is cached in Awake and rewritten on every enable, so the shown values
/// are those at that moment.
/// </summary>
[RequireComponent(typeof(SpriteText))]
public class UIShowStats : MonoBehaviour
{
    private SpriteText m_stStats;

	void Awake()
	{
		m_stStats = gameObject.GetComponent<SpriteText>();
	}
	
	void OnEnable()
	{
        StringBuilder builder = new StringBuilder();

        // Entries are separated by the platform line separator.
        string endLine = Environment.NewLine;

        Localization.XML.Item item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_OVERALL");
        builder.Append(item.Text + ": " + Tools.GetFormattedTimeInHours(Statistics.TimeOverall) + endLine);

        item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_PLAYED");
        builder.Append(item.Text + ": " + Tools.GetFormattedTimeInHours(Statistics.TimePlayed) + endLine);

        item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_EDITED");
        builder.Append(item.Text + ": " + Tools.GetFormattedTimeInHours(Statistics.TimeEdited) + endLine);

        item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TRACKS_DRIVEN");
        builder.Append(item.Text + ": " + Statistics.TracksDriven + endLine);

        item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIME_RESTARTED");
        builder.Append(item.Text + ": " + Statistics.TracksRestarted + endLine);

        item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_CAR");
        // FavouriteCar must hold two parts joined by '#'; for example, "A#B" prints "A, B" on its
        // own line. Without a '#', the index 1 access throws.
        string[] leftRight = Statistics.FavouriteCar.Split('#');
        builder.Append(item.Text + ": " + endLine + leftRight[0] + ", " + leftRight[1] + endLine);

        item = Localization.GetLocalizationItem("MENU_PROFILE_STATS_TIMES_DIED");
        builder.Append(item.Text + ": " + Statistics.TimesDied + endLine);

        m_stStats.Text = builder.ToString();
	}
}
