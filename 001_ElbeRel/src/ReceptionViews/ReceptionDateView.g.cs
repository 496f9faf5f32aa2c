using System;

namespace ElbeRel.ReceptionViews {
	
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ReceptionDateView : global::Xamarin.Forms.ContentView {
		
		public System.TimeSpan ReceptionTimeBegin
		{
			get
			{
				return StartTimePicker.Time;
			}
			set
			{
				if (System.TimeSpan.Equals(ReceptionTimeBegin, value))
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
				if (System.TimeSpan.Equals(ReceptionTimeEnd, value))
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
				if (System.DateTime.Equals(ReceptionBegin,value))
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
