using System.Windows.Forms;

namespace sacd_extract_GUI {

	/// <summary>
	/// One function tab of the main window. FormMain calls these members on each of its tabs.
	/// </summary>
	public abstract class FuncTab : TabPage {
		//========================
		public abstract void LoadAppSettings();
		//========================
		public abstract void AppCommandOrPathChanged();
		//========================
		public abstract void SaveAppSettings();
		//========================
		public abstract void Run();
	}//public abstract class FuncTab : TabPage {
};//namespace sacd_extract_GUI {
