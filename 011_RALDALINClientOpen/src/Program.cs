using System;
using System.Windows.Forms;

namespace RALDALIN.ClientOpen
{
	static class Program
	{
		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Must run before the first form is created, or controls use the classic style.
			Application.EnableVisualStyles();
			Application.Run(new OpenForm());
		}
	}
}
