// Stand-in for the advertising SDK's GBNHZinit and GBNHZshow: no ads can load here, so every load
// listener is told false at once, and showing an ad only prints "ad <placement>".
using System;
using System.Collections.Generic;

public static class GBNHZinit
{
    private static readonly List<Action<bool>> listeners = new List<Action<bool>>();

    /// <summary>
    /// Keeps the listener and tells it at once that no ads loaded.
    /// </summary>
    public static void AddOnLoadListener(Action<bool> listener)
    {
        if (listener == null)
        {
            return;
        }

        listeners.Add(listener);
        listener(false);
    }

    public static void RemoveOnLoadListener(Action<bool> listener)
    {
        listeners.Remove(listener);
    }
}

public class GBNHZshow
{
    private static readonly GBNHZshow instance = new GBNHZshow();

    public static GBNHZshow Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Shows nothing: prints "ad <placement>" on standard output.
    /// </summary>
    public void Show(string placement)
    {
        Console.WriteLine("ad " + placement);
    }
}
