/*
 * Builds the real main window and checks, through reflection, that it holds the Multiple Files tab
 * and that IsAppExists follows the path box. The assembly attribute turns off parallel runs across
 * all the test classes.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace sacd_extract_GUI.Tests {

	public class FormMainTests {
		//========================
		/// <summary>Reads a control that the window or a tab keeps in a private field.</summary>
		public static T Field<T>( object in_Owner, string in_Name ) {
			return (T)in_Owner.GetType().GetField( in_Name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( in_Owner );
		}
		//========================
		[Fact]
		public void HoldsTheTabAndChecksTheAppPathFromItsBox() {
			string text = Path.GetTempFileName();
			File.WriteAllText( text, "MY text" );
			using( FormMain form = new FormMain() ) {
				form.Show();
				Assert.IsType<TabMultipleFiles>( Field<TabControl>( form, "m_TabControl" ).TabPages[ 0 ] );

				TextBox box = Field<TextBox>( form, "m_TextBox_PathTo_sacd_extract_app" );
				// The test assembly passes the header check, a text file fails it, and a missing
				// file fails File.Exists.
				box.Text = typeof( FormMain ).Assembly.Location;
				Assert.True( form.IsAppExists() );
				box.Text = text;
				Assert.False( form.IsAppExists() );
				box.Text = text + ".missing";
				Assert.False( form.IsAppExists() );
			}
		}
	}
}
