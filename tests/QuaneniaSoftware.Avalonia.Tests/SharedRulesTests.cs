/*
 * Two headless tests check shared rules. The first runs a licence check twice for one product and
 * expects a single warning through a temporary log sink. The second checks that a delegate command
 * asks its can-execute function about each parameter and raises its change event only when told
 * to.
 */
using System.Collections.Generic;
using Avalonia.Headless.XUnit;
using Avalonia.Logging;
using QuaneniaSoftware.Properties;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.Avalonia.Tests;

public class SharedRulesTests
{
	private sealed class TestProductInfo : UIAssemblyInfoBase
	{
		public override int ProductId => 990001;
	}

	private sealed class WarningSink : ILogSink
	{
		public List<string> Messages { get; } = new();

		public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;

		public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => this.Messages.Add(messageTemplate);

		/// <summary>
		/// Records the joined property values instead of the template, so the assertion on "No
		/// licence" looks at the values handed to the logger.
		/// </summary>
		public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
			=> this.Messages.Add(string.Join(" ", propertyValues));
	}

	[AvaloniaFact]
	public void Licence_check_finds_no_licence_and_reports_it_once_per_product()
	{
		var sink = new WarningSink();
		// Logger.Sink is static, so the previous sink is kept here and put back in finally; a
		// failed assertion still restores it for other tests.
		var previous = Logger.Sink;
		Logger.Sink = sink;
		try
		{
			var info = new TestProductInfo();
			info.ValidateLicense(this);
			info.ValidateLicense(this);

			var message = Assert.Single(sink.Messages);
			Assert.Contains("No licence", message);
			Assert.True(UIAssemblyInfoBase.IsUnlicensedUseReported(990001));
		}
		finally
		{
			Logger.Sink = previous;
		}
	}

	[AvaloniaFact]
	public void Delegate_command_asks_its_can_execute_function_and_announces_changes()
	{
		var allowed = false;
		int? executed = null;
		var command = new DelegateCommand<int>(p => executed = p, p => allowed && p > 0);
		var changes = 0;
		command.CanExecuteChanged += (_, _) => changes++;

		Assert.False(command.CanExecute(5));
		allowed = true;
		command.RaiseCanExecuteChanged();
		Assert.Equal(1, changes);
		Assert.True(command.CanExecute(5));
		Assert.False(command.CanExecute(-1));

		command.Execute(7);
		Assert.Equal(7, executed);
	}
}
