/*
 * Resolves the strings that bar automation peers report, reading them from the peer's owning
 * control and falling back step by step until a value is found. GetStringPropertyValue reads one
 * property and treats an empty string as null. ResolveAutomationId and ResolveName try explicit
 * automation properties first, then bar-specific values from BarControlService, and finally the
 * caller's base implementation passed as defaultFunc. A null peer or a peer without an owner skips
 * straight to the end result.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

internal static class AutomationPeerExtensions
{
	/// <summary>Gets whether automation peers are in use; the callers are peers, so one exists.</summary>
	internal static bool IsAutomationPeerInitialized => true;

	public static string GetStringPropertyValue(this ControlAutomationPeer elementPeer, AvaloniaProperty property)
	{
		object value;
		if (!(elementPeer?.Owner is { } element))
		{
			value = null;
		}
		else
		{
			value = element.GetValue(property);
		}
		string text = value as string;
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		return text;
	}

	public static string ResolveAutomationId(this ControlAutomationPeer elementPeer, Func<string> defaultFunc)
	{
		string text = null;
		if (elementPeer?.Owner is { } element)
		{
			text = AutomationProperties.GetAutomationId(element);
			if (string.IsNullOrEmpty(text))
			{
				text = element.Name;
				if (string.IsNullOrEmpty(text))
				{
					text = BarControlService.GetKey(element);
					// A key equal to the control's default key is discarded, so the id falls
					// through to defaultFunc rather than reporting a generated key.
					if (!string.IsNullOrEmpty(text) && text == BarControlService.GetDefaultKey(element))
					{
						text = null;
					}
					if (string.IsNullOrEmpty(text))
					{
						text = defaultFunc?.Invoke();
					}
				}
			}
		}
		// Unlike ResolveName, this never returns null; an unresolved id becomes an empty string.
		return text ?? string.Empty;
	}

	public static string ResolveName(this ControlAutomationPeer elementPeer, Func<string> defaultFunc)
	{
		string result = null;
		if (elementPeer?.Owner is { } element)
		{
			result = AutomationProperties.GetName(element);
			if (string.IsNullOrEmpty(result))
			{
				result = BarControlService.GetLabel(element);
				if (string.IsNullOrEmpty(result) && defaultFunc != null)
				{
					result = defaultFunc();
				}
			}
		}
		// Null when there is no owner, or when every source is empty and defaultFunc is null.
		return result;
	}
}
