using System;
using System.Windows.Forms;

namespace RALDALIN.Client.Manager
{
	static class Program
	{
		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Visual styles must be enabled before the first form is created.
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
