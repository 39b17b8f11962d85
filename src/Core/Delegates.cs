/*
 * Declares callback signatures used across the program: generic five- and six-argument void
 * actions, and callbacks for leaderboard results, touch input, store purchases and wizard events.
 */
using System.Collections.Generic;

public delegate void Action<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

public delegate void Action<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6);

public delegate void GetLeaderboardEntriesFunc(bool success, List<LeaderboardEntry> entries);

public delegate bool InputCallback(IList<TouchData> touchData);

public delegate void StoreEventFunc(ItemId item, StoreError error);

public delegate void StoreEventListFunc(ItemId[] items, StoreError error);

public delegate void WizardBoolFunc(IWizard wizard, bool value);

public delegate void WizardVoidFunc(IWizard wizard);
