/*
 * A ListView that focuses itself after the base control has handled any horizontal or vertical
 * scroll message.
 */
using System.Windows.Forms;

namespace torneTec.EIF.GUI.Library
{
	public class MyListView : ListView
	{
		const int WM_HSCROLL = 0x114;  
		const int WM_VSCROLL = 0x115;
		protected override void WndProc( ref Message m )
		{     
			base.WndProc( ref m );
			if ( ( m.Msg == WM_HSCROLL ) || ( m.Msg == WM_VSCROLL ) )
			{        
				this.Focus();      
			}
		}
	}
}
