using System;
using System.Windows.Forms;

namespace sacd_extract_GUI {

	static class Program {
		//========================
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			// This must run before any window is created, or WinForms throws.
			Application.SetCompatibleTextRenderingDefault( false );
			Application.Run( new FormMain() );
		} // static void Main() {
	}//static class Program {
};//namespace sacd_extract_GUI {
