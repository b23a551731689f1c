/*
 * Runs the background server as a single instance, resolves missing assemblies from a
 * bitness-specific folder, and hands control to the application context's message loop.
 */
using SOLRATRA.Background.Server.Classes;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SOLRATRA.Background.Server
{
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			// A second process gets no ownership from the mutex constructor, so its zero-timeout
			// wait fails and Main exits at once.
			if (singleInstanceCheckMutex.WaitOne(TimeSpan.Zero, true))
			{
				AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				Application.Run(new Classes.CustomApplicationContext());
			}
		}

		private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Example: in a 64-bit process, a request for assembly Foo loads x64\Foo.dll beside
			// the executable. A failed load returns null, so the runtime's usual failure follows.
			String resourceName = new System.Reflection.AssemblyName(args.Name).Name + ".dll";
			System.Reflection.Assembly assembly = null;
			try
			{
				if (Environment.Is64BitProcess)
				{
					assembly = System.Reflection.Assembly.LoadFrom(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\x64\\" + resourceName);
				}
				else
				{
					assembly = System.Reflection.Assembly.LoadFrom(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\x86\\" + resourceName);
				}
			}
			catch (Exception)
			{

			}
			return assembly;
		}

		private static readonly Mutex singleInstanceCheckMutex = new Mutex(true, @"{D305E179-1F0F-46F1-8F3E-CF0F5230F05E}");
	}
}
