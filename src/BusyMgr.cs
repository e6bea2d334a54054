/*
 * Keeps a busy flag for each action name. Setting creates or raises the flag, and clearing lowers
 * it only if it exists. Checking reports false for actions that were never set.
 */
using UnityEngine;
using System.Collections.Generic;

public class BusyMgr {
    public static BusyMgr Instance = new BusyMgr();

    bool busy;

    private Dictionary<string, bool> busyActions;

    public BusyMgr()
    {
        busyActions = new Dictionary<string, bool>();
    }

    public void SetBusyState(string action)
    {
        if (busyActions.ContainsKey(action))
        {
            busyActions[action] = true;
        }
        else {
            busyActions.Add(action, true);
        }
    }

    /// <summary>
    /// Clearing an action that was never set adds nothing, so it still reads as not busy.
    /// </summary>
    public void ClearBusyState(string action)
    {
        if (busyActions.ContainsKey(action))
            busyActions[action] = false;
    }

    public bool CheckBusyState(string action)
    {
        if (busyActions.ContainsKey(action))
            return busyActions[action];
        return false;
    }
}
