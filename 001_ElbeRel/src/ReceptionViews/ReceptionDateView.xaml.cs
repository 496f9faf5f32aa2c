/*
 * Date and time pickers of a reception. The properties read the pickers; on a set they write them
 * and raise a change only when the value differs. InitFields copies CurrentReception's values
 * straight into the pickers and raises no change of these properties. Both PropertyChanged
 * handlers keep the end no earlier than the start: a start of 10:00 with an end of 09:30 moves the
 * end to 10:00.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews {
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReceptionDateView : ContentView {
		
		public TimeSpan ReceptionTimeBegin
		{
			get
			{
				return StartTimePicker.Time;
			}
			set
			{
				if (TimeSpan.Equals(ReceptionTimeBegin, value))
					return;
				StartTimePicker.Time = value;
				OnPropertyChanged(nameof(ReceptionTimeBegin));
			}
		}

		public TimeSpan ReceptionTimeEnd
		{
			get
			{
				return EndTimePicker.Time;
			}
			set
			{
				if (TimeSpan.Equals(ReceptionTimeEnd, value))
					return;
				EndTimePicker.Time = value;
				OnPropertyChanged(nameof(ReceptionTimeEnd));
			}
		}
		
		public DateTime ReceptionBegin
		{
			get
			{
				return DataPicker.Date;
			}
			set
			{
				if (DateTime.Equals(ReceptionBegin,value))
					return;
				DataPicker.Date = value;
				OnPropertyChanged(nameof(ReceptionBegin));
			}
		}

		public ReceptionDateView ()
		{
			InitializeComponent();
		}

		public void InitFields()
		{
			StartTimePicker.Time = Singletones.CurrentDataStorage.DataStorage.CurrentReception.ReceptionTimeBegin;
			EndTimePicker.Time = Singletones.CurrentDataStorage.DataStorage.CurrentReception.ReceptionTimeEnd;
			DataPicker.Date = Singletones.CurrentDataStorage.DataStorage.CurrentReception.ReceptionBegin;
		}

		void StartTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Runs on any picker property change, not only Time, and only ever moves the end,
			// never the start.
			if (StartTimePicker.Time > EndTimePicker.Time) {
				EndTimePicker.Time = StartTimePicker.Time;
			}
		}

		void EndTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (StartTimePicker.Time > EndTimePicker.Time)
			{
				EndTimePicker.Time = StartTimePicker.Time;
			}
		}
	}
}
