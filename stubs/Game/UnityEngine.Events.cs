// Stand-in for Unity's events (UnityEngine.Events): listeners that are added and invoked. Written
// from the plugin's calls; it is not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T0>(T0 arg0);

public class UnityEvent
{
    readonly List<UnityAction> listeners = new();

    public void AddListener(UnityAction call) => listeners.Add(call);

    public void Invoke()
    {
        foreach (var call in listeners) call();
    }
}

public abstract class UnityEvent<T0>
{
    readonly List<UnityAction<T0>> listeners = new();

    public void AddListener(UnityAction<T0> call) => listeners.Add(call);

    public void Invoke(T0 arg0)
    {
        foreach (var call in listeners) call(arg0);
    }
}
