using System;
using System.Collections.Generic;

[Serializable]
public class GameData
{
    public int activeLevel = 1;

    public int maxLevel = 1;

    public int liveCount;

    public int clueCount;

    public int coinCount;

    public bool isSoundOff;

    public bool isMusicOff;

    public bool isRemoveAds;

    public bool isWinGift;

    public DateTime? dtGiftTime;

    /// <summary>
    /// Level index (activeLevel - 1) to the seconds of its win
    /// </summary>
    public Dictionary<int, int> dictionary = new Dictionary<int, int>();
}
