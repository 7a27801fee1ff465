/*
 * A WPF user control that shows one entry of a call history list: the time, the caller and callee,
 * an icon for the kind of call and, for some kinds, a rounded duration. The second constructor
 * fills the public properties and then copies them into the labels. Because the properties are
 * plain auto-properties, later changes to them do not update the display.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VelraVia
{
	/// <summary>
	/// Interaction logic for CallHistoryView.xaml
	/// </summary>
	public partial class CallHistoryView : UserControl
	{
		public enum CallType
		{
			Incoming = 0,
			Missed = 1,
			Outgoing = 2,
			Cancelled = 3,
			Busy = 4,
			Ringing = 5,
			Direct = 6
		}
		public object Data { get; set; }
		public DateTime CalledOn { get; set; }
		public string CallFrom { get; set; }
		public string CallTo { get; set; }
		public CallType Call { get; set; }
		public int CallDuration { get; set; }
		public CallHistoryView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each residentList value must hold "FirstName" and "Surname" keys, or the indexer throws.
		/// A null from or to value also throws when residentList is not null.
		/// </summary>
		public CallHistoryView(DateTime dateTime, string from, string to, CallType callType, int duration, Dictionary<string, Dictionary<string, string>> residentList)
		{
			InitializeComponent();

			this.CalledOn = dateTime;
			// A known resident shows as a name, with the raw value in parentheses in the plot
			// label. Any other value is shown as it stands, and the plot label is hidden.
			if (residentList != null && residentList.ContainsKey(from))
			{
				this.CallFrom = string.Format("{0} {1}", residentList[from]["FirstName"], residentList[from]["Surname"]);
				lblFromPlot.Content = string.Format("({0})", from);
			}
			else
			{
				this.lblFromPlot.Visibility = Visibility.Collapsed;
				this.CallFrom = from;
			}

			if (residentList != null && residentList.ContainsKey(to))
			{
				this.CallTo = string.Format("{0} {1}", residentList[to]["FirstName"], residentList[to]["Surname"]);
				lblToPlot.Content = string.Format("({0})", to);
			}
			else
			{
				this.lblToPlot.Visibility = Visibility.Collapsed;
				this.CallTo = to;
			}
			this.Call = callType;
			this.CallDuration = duration;

			this.lblDuration.Content = string.Empty;

			this.lblTime.Content = this.CalledOn.ToString("h:mm tt d/MMM/yy");
			this.lblFrom.Content = this.CallFrom;
			this.lblTo.Content = this.CallTo;


			// Every icon is hidden first so that only the one matching callType is shown below. An
			// undefined enum value leaves them all hidden.
			this.imgCallBusy.Visibility = this.imgCallCancelled.Visibility = this.imgCallIn.Visibility = this.imgCallMissed.Visibility = this.imgCallOut.Visibility = this.imgCallRinging.Visibility = this.imgCallDirect.Visibility = Visibility.Collapsed;

			// A zero or negative duration leaves ts at zero, which keeps the duration label empty.
			TimeSpan ts = new TimeSpan();
			if (duration > 0)
			{
				ts = TimeSpan.FromSeconds(duration);
			}

			switch (callType)
			{
				case CallType.Incoming:
					imgCallIn.Visibility = Visibility.Visible;

					// Durations under 60 seconds show rounded seconds; longer ones show rounded
					// minutes. For example, 45 gives "45 seconds" and 1 gives "1 second". 150 is
					// 2.5 minutes, which Math.Round rounds to even, giving "2 minutes".
					this.lblDuration.Content = (ts.TotalSeconds > 0) ? ((ts.TotalSeconds < 60) ? Math.Round(ts.TotalSeconds, 0).ToString() + " second" + ((Math.Round(ts.TotalSeconds, 0) > 1) ? "s" : "") : Math.Round(ts.TotalMinutes, 0).ToString() + " minute" + ((Math.Round(ts.TotalMinutes, 0) > 1) ? "s" : "")) : "";
					break;
				case CallType.Outgoing:
					imgCallOut.Visibility = Visibility.Visible;

					this.lblDuration.Content = (ts.TotalSeconds > 0) ? ((ts.TotalSeconds < 60) ? Math.Round(ts.TotalSeconds, 0).ToString() + " second" + ((Math.Round(ts.TotalSeconds, 0) > 1) ? "s" : "") : Math.Round(ts.TotalMinutes, 0).ToString() + " minute" + ((Math.Round(ts.TotalMinutes, 0) > 1) ? "s" : "")) : "";
					break;
				// Missed, cancelled, busy and ringing calls keep the empty duration label.
				case CallType.Missed:
					imgCallMissed.Visibility = Visibility.Visible;
					break;
				case CallType.Cancelled:
					imgCallCancelled.Visibility = Visibility.Visible;
					break;
				case CallType.Busy:
					imgCallBusy.Visibility = Visibility.Visible;
					break;
				case CallType.Direct:
					imgCallDirect.Visibility = Visibility.Visible;
					this.lblDuration.Content = (ts.TotalSeconds > 0) ? ((ts.TotalSeconds < 60) ? Math.Round(ts.TotalSeconds, 0).ToString() + " second" + ((Math.Round(ts.TotalSeconds, 0) > 1) ? "s" : "") : Math.Round(ts.TotalMinutes, 0).ToString() + " minute" + ((Math.Round(ts.TotalMinutes, 0) > 1) ? "s" : "")) : "";
					break;
				case CallType.Ringing:
					imgCallRinging.Visibility = Visibility.Visible;
					break;
			}
		}
	}
}
