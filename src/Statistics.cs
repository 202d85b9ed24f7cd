/*
 * A static front for gameplay statistics. Its properties read and change the MiscData and car
 * drive counts held by SaveGame.Instance, so the first access may trigger the save file load. Its
 * Increase methods bump one counter each and report matching achievement progress through
 * Progression. Nothing here writes the file; changes last only once SaveGame saves.
 */
using System;
using System.Linq;
using UnityEngine;
using UGUI = UnityEngine.GUI;

using Random = UnityEngine.Random;

public class Statistics
{
    public Statistics() { }

    public static float TimeOverall { get { return SaveGame.Instance.MiscData.TimeEdited + SaveGame.Instance.MiscData.TimePlayed; } }

    public static float TimePlayed { get { return SaveGame.Instance.MiscData.TimePlayed; } set { SaveGame.Instance.MiscData.TimePlayed = value; } }
    public static float TimeEdited { get { return SaveGame.Instance.MiscData.TimeEdited; } set { SaveGame.Instance.MiscData.TimeEdited = value; } }

    public static int TracksDriven { get { return SaveGame.Instance.MiscData.TracksDriven; } }
    public static int TracksRestarted { get { return SaveGame.Instance.MiscData.TracksRestarted; } }

    public static string FavouriteCar
    {
        get
        {
            // highest starts at -1, so the first car is taken even with a count of 0, and the
            // strict > keeps the earlier car on ties. With no cars the result is empty; otherwise
            // it is CarType, "#" and the car object's name.
            int highest = -1, val = 0;
            string highestID = string.Empty;
            foreach (var cd in CarData.AllCarData)
            {
                val = SaveGame.Instance.GetCarDriveCount(cd.ID);
                if (val > highest)
                {
                    highestID = cd.CarType + "#" + cd.gameObject.name;
                    highest = val;
                }
            }
            return highestID;
        }
    }

    /// <summary>
    /// This counts both explosions and falls.
    /// </summary>
    public static int TimesDied { get { return SaveGame.Instance.MiscData.Exploded + SaveGame.Instance.MiscData.FellDown; } }

    public static void IncreaseTracksDrivenCount(LevelData lvl)
    {
        SaveGame.Instance.MiscData.TracksDriven++;

        // Every track counts toward TracksDriven, but the three achievements advance only for
        // tracks that are neither OFFICIAL nor EDITOR.
        if (lvl.Location == ELevelLocation.OFFICIAL || lvl.Location == ELevelLocation.EDITOR) return;
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID8", 10, null);
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID9", 2, null);
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID10", 1, null);
    }
    public static void IncreaseTracksRestartedCount() { SaveGame.Instance.MiscData.TracksRestarted++; }

    public static void IncreaseCarDrivenCount(string type, string skin)
    {
        // SingleOrDefault returns null when no car matches, in which case nothing is counted. It
        // throws if more than one car matches the type and skin.
        var car = CarData.AllCarData.SingleOrDefault(cd => cd.CarType == type && cd.CarName == skin);
        if (car != null)
            SaveGame.Instance.CarDriven(car.ID);
    }

    public static void IncreaseRatedCount()
    {
        SaveGame.Instance.MiscData.Rated++;
        // ID11 completes on the first rating, while ID12 and ID13 grow by 5 and 2 per call.
        Progression.ReportAchievementProgressAbsolute("ACHIEVEMENT_ID11", 100, null);
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID12", 5, null);
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID13", 2, null);
    }
    public static void IncreaseSubmittedCount()
    {
        SaveGame.Instance.MiscData.Submitted++;
        Progression.ReportAchievementProgressAbsolute("ACHIEVEMENT_ID4", 100, null);
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID5", 10, null);
        Progression.ReportAchievementProgress("ACHIEVEMENT_ID6", 5, null);
    }

    public static void IncreaseExplodedCount()
    {
        SaveGame.Instance.MiscData.Exploded++;
        Progression.ReportAchievementProgressAbsolute("ACHIEVEMENT_ID15", 100, null);
    }
    public static void IncreaseFallDownCount()
    {
        SaveGame.Instance.MiscData.FellDown++;
        Progression.ReportAchievementProgressAbsolute("ACHIEVEMENT_ID14", 100, null);
    }
}
