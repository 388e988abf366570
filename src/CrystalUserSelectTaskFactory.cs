/*
 * Lets the user pick a Crystal report file and turns it into a task. An open-file dialog, owned by
 * the caller's window, starts in the configured default folder or else the last stored report
 * location. The chosen file is then passed to ReportValidationForm, and its validated task is
 * wrapped in a TaskReference. Null is returned if either dialog is not confirmed.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Sage.UI.WindowsAPI;

namespace Sage.UI.AppShell
{	
	public class CrystalUserSelectTaskFactory : TaskCreatorBase
	{
		#region override methods
        string _defaultFolder;
		public override string TaskTypeDescription 
		{
			get 
			{
				return Strings.CrystalReportsFileTypes;
			}
		}

		public override bool FileBasedTask 
		{
            get { return true; }
		}

        public override string DefaultFolder
        {
            set { _defaultFolder = value; }
        }

        public override bool IsFactoryTypeofTask(ITask task)
        {
            bool retVal = false;
            // This is an exact type match, so subclasses of CrystalReportTask are not claimed.
            if (task.GetType() == typeof(CrystalReportTask))
            {
                retVal = true;
            }

            return retVal;
        }

        public override ITask SelectTask(IntPtr parentWindowHandle)
        {
            ITask retVal = null;

            OpenFileDialog theFileDialog = new OpenFileDialog();
            theFileDialog.Title = Strings.SelectReport;
            theFileDialog.Filter = Strings.CrystalReportFilesFilter;
            HostedAppSettings appSettings = new HostedAppSettings(_appshell);
            // A null or empty default folder falls back to the last report location from the
            // settings.
            theFileDialog.InitialDirectory = (_defaultFolder != null  && _defaultFolder != string.Empty)? _defaultFolder : appSettings.LastCrystalReportLocation;

            // Wraps the raw handle so both dialogs are owned by the host window.
            Win32Window win32Window = new Win32Window((int)parentWindowHandle);
            if (theFileDialog.ShowDialog(win32Window) == DialogResult.OK)
            {
                ReportValidationForm validatorForm = new ReportValidationForm(_appshell);
                validatorForm.ReportFile = theFileDialog.FileName;

                // The validation form returns OK only when its worker produced a task. After
                // showing an error it returns Abort.
                if (validatorForm.ShowDialog(win32Window) == DialogResult.OK)
                {
                    retVal = new TaskReference(validatorForm.ValidatedReportTask);
                }

                // Both dialogs are disposed once their modal run ends, whatever the result.
                validatorForm.Dispose();
            }

            theFileDialog.Dispose();
            return retVal;
        }

		#endregion

		#region methods

		protected override void LoadIcon()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();

			_creatorIcon = new Icon(assembly.GetManifestResourceStream(
				"Sage.UI.AppShell.Res.Crystal.ico"));
		}

		#endregion
	}
}
