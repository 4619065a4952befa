#pragma warning disable 1591

namespace Torlelia.Dorlavan.Droid {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.2.4.160")]
	public partial class Resource {
		static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable
		{
			public const int empty_pin = 0x7f080001;
			public const int filled_pin = 0x7f080002;
		}
		
		public partial class Id
		{
			public const int action_filter = 0x7f0a0001;
			public const int action_search = 0x7f0a0002;
			public const int calendar = 0x7f0a0015;
			public const int container = 0x7f0a0003;
			public const int content_frame = 0x7f0a0004;
			public const int drawerLayout = 0x7f0a0005;
			public const int image = 0x7f0a0006;
			public const int imgAppUpdateNotification = 0x7f0a0007;
			public const int navigationView = 0x7f0a0009;
			public const int pnlEnd = 0x7f0a000a;
			public const int pnlPincodeContainer = 0x7f0a000b;
			public const int pnlStart = 0x7f0a000c;
			public const int pnlUpdateApp = 0x7f0a000d;
			public const int search = 0x7f0a000e;
			public const int tabs = 0x7f0a000f;
			public const int tools_toolbar = 0x7f0a0010;
			public const int txtDescription = 0x7f0a0011;
			public const int txtField = 0x7f0a0012;
			public const int txtUsername = 0x7f0a0013;
			public const int wvTos = 0x7f0a0014;
			public const int btnRecord = 0x7f0a0a01;
			public const int btnStop = 0x7f0a0a02;
			public const int txtState = 0x7f0a0a03;
		}
		
		public partial class Layout
		{
			public const int ActivationView = 0x7f0c0001;
			public const int AddMediaView = 0x7f0c0002;
			public const int ClassicLoginView = 0x7f0c0003;
			public const int EditAppointmentView = 0x7f0c0004;
			public const int EditNoteView = 0x7f0c0005;
			public const int EditPatientJournalView = 0x7f0c0006;
			public const int FingerprintSetupView = 0x7f0c0007;
			public const int FirstLoginView = 0x7f0c0008;
			public const int fragment_calendar = 0x7f0c0009;
			public const int fragment_menu = 0x7f0c000a;
			public const int fragment_patientdetail = 0x7f0c000b;
			public const int fragment_patientlist = 0x7f0c000c;
			public const int fragment_selectappointment = 0x7f0c000d;
			public const int fragment_tasks = 0x7f0c000e;
			public const int InfoView = 0x7f0c000f;
			public const int LoginSettingsView = 0x7f0c0010;
			public const int LoginView = 0x7f0c0011;
			public const int MainView = 0x7f0c0012;
			public const int MediaView = 0x7f0c0013;
			public const int PatientAppointmentsView = 0x7f0c0014;
			public const int PatientFilterView = 0x7f0c0015;
			public const int PatientGoalsView = 0x7f0c0016;
			public const int PatientInfoView = 0x7f0c001f;
			public const int PatientJournalsView = 0x7f0c0017;
			public const int PatientMeasurementView = 0x7f0c0018;
			public const int PatientTasksView = 0x7f0c0019;
			public const int PictureViewerView = 0x7f0c0020;
			public const int PincodeSetupView = 0x7f0c001a;
			public const int PincodeValidationView = 0x7f0c001b;
			public const int SelectPatientView = 0x7f0c001c;
			public const int SettingsView = 0x7f0c001d;
			public const int TermsOfUseView = 0x7f0c001e;
			public const int AddScannedMediaView = 0x7f0c0a01;
			public const int RecordAudioView = 0x7f0c0a02;
		}
		
		public partial class Menu
		{
			public const int patientlist_menu = 0x7f0d0001;
			public const int search_menu = 0x7f0d0002;
		}
		
		public partial class String
		{
			public const int close = 0x7f100001;
			public const int open = 0x7f100002;
		}
		
		public partial class Style
		{
			public const int AppTheme = 0x7f110001;
			public const int AppTheme_View = 0x7f110002;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
    }
}
#pragma warning restore 1591
