using System;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Listens to an event for an instance that it holds weakly, so the event source does not keep the instance alive.
/// </summary>
/// <typeparam name="TInstance">The type of the listening instance.</typeparam>
/// <typeparam name="TEventArgs">The type of the event data.</typeparam>
public class WeakEventListener<TInstance, TEventArgs> where TInstance : class
{
	private readonly WeakReference<TInstance> instance;
	private Action<TInstance, object?, TEventArgs>? onEvent;
	private Action<WeakEventListener<TInstance, TEventArgs>>? onDetach;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="instance">The listening instance.</param>
	/// <param name="onEvent">Called with the instance when the event occurs.</param>
	/// <param name="onDetach">Called to unsubscribe the listener from the event source.</param>
	public WeakEventListener(TInstance instance, Action<TInstance, object?, TEventArgs> onEvent, Action<WeakEventListener<TInstance, TEventArgs>> onDetach)
	{
		this.instance = new WeakReference<TInstance>(instance);
		this.onEvent = onEvent;
		this.onDetach = onDetach;
	}

	/// <summary>
	/// Handles the event: passes it on while the instance lives, else detaches.
	/// </summary>
	public void OnEvent(object? source, TEventArgs e)
	{
		if (this.instance.TryGetTarget(out var target))
			this.onEvent?.Invoke(target, source, e);
		else
			this.Detach();
	}

	/// <summary>
	/// Unsubscribes the listener from the event source.
	/// </summary>
	public void Detach()
	{
		var detach = this.onDetach;
		this.onDetach = null;
		this.onEvent = null;
		detach?.Invoke(this);
	}
}
