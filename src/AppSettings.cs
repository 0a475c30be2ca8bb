/*
 * Keeps the window's and the Multiple Files tab's user choices through ApplicationSettingsBase.
 * Every property reads and writes the base indexer under a key equal to its own name, and its
 * DefaultSettingValue string is converted to the property type when nothing has been saved yet.
 * One shared instance, Default, serves the whole program: FormMain fills its controls from it on
 * Load, writes the app path into it on each edit, and has the tabs load and save their own values.
 * Save is called only while the window closes, so any change made before then lives in memory
 * alone.
 */
using System.Configuration;

namespace sacd_extract_GUI {

	/// <summary>
	/// The user's settings, kept across starts in the user's profile. The option defaults are
	/// those with which Core.ISOInfo starts an image: -2 and -p on, the others off.
	/// </summary>
	public sealed class AppSettings : ApplicationSettingsBase {
		//========================
		static AppSettings m_Default = new AppSettings();
		/// <summary>
		/// The instance is created once, when the type is first used, so the window and every tab
		/// read and write the same values before they are saved.
		/// </summary>
		public static AppSettings Default {
			get { return m_Default; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string _FormMain_PathTo_sacd_extract_app {
			// The key must match the property name exactly, because the base class finds the
			// setting by that name and throws at run time on an unknown key. The empty default
			// leaves the box empty on a first start.
			get { return (string)this[ "_FormMain_PathTo_sacd_extract_app" ]; }
			set { this[ "_FormMain_PathTo_sacd_extract_app" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "True" )]
		public bool _TabMultipleFile_2ch_tracks {
			// The settings provider parses "True" and "False" to bool, and the cast relies on the
			// stored value staying a bool.
			get { return (bool)this[ "_TabMultipleFile_2ch_tracks" ]; }
			set { this[ "_TabMultipleFile_2ch_tracks" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "False" )]
		public bool _TabMultipleFile_mch_tracks {
			get { return (bool)this[ "_TabMultipleFile_mch_tracks" ]; }
			set { this[ "_TabMultipleFile_mch_tracks" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "False" )]
		public bool _TabMultipleFile_output_dsdiff_em {
			get { return (bool)this[ "_TabMultipleFile_output_dsdiff_em" ]; }
			set { this[ "_TabMultipleFile_output_dsdiff_em" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "True" )]
		public bool _TabMultipleFile_output_dsdiff {
			get { return (bool)this[ "_TabMultipleFile_output_dsdiff" ]; }
			set { this[ "_TabMultipleFile_output_dsdiff" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "False" )]
		public bool _TabMultipleFile_output_dsf {
			get { return (bool)this[ "_TabMultipleFile_output_dsf" ]; }
			set { this[ "_TabMultipleFile_output_dsf" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "False" )]
		public bool _TabMultipleFile_convert_dst {
			get { return (bool)this[ "_TabMultipleFile_convert_dst" ]; }
			set { this[ "_TabMultipleFile_convert_dst" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "False" )]
		public bool _TabMultipleFile_export_cue {
			get { return (bool)this[ "_TabMultipleFile_export_cue" ]; }
			set { this[ "_TabMultipleFile_export_cue" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "True" )]
		public bool _TabMultipleFile_Params_Visible {
			get { return (bool)this[ "_TabMultipleFile_Params_Visible" ]; }
			set { this[ "_TabMultipleFile_Params_Visible" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "True" )]
		public bool _TabMultipleFile_Tracks_Visible {
			get { return (bool)this[ "_TabMultipleFile_Tracks_Visible" ]; }
			set { this[ "_TabMultipleFile_Tracks_Visible" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string _TabMultipleFile_LastPathTo_ISO {
			get { return (string)this[ "_TabMultipleFile_LastPathTo_ISO" ]; }
			set { this[ "_TabMultipleFile_LastPathTo_ISO" ] = value; }
		}
		//========================
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string _TabMultipleFile_PathTo_Save {
			get { return (string)this[ "_TabMultipleFile_PathTo_Save" ]; }
			set { this[ "_TabMultipleFile_PathTo_Save" ] = value; }
		}
	}//public sealed class AppSettings : ApplicationSettingsBase {
};//namespace sacd_extract_GUI {
