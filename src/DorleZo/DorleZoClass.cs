/*
 * Enforces a license for a desktop application by checking a public key and a license file in a
 * per-application folder under the common application data directory. CheckLicense is the core of
 * this: it copies the two files to hidden backups and validates the backups through
 * LicenseHandler. It then publishes the result through LicenseStatus and its change event and
 * shows a dialog for each failing status. It stops the five-minute DispatcherTimer while it runs
 * and restarts it at the end, so once called it repeats on every tick. Failure dialogs accept a
 * dropped zip holding both files, which is unpacked into the folder and checked again at once.
 */
using VelraVia.MessageBox;
using Rhino.Licensing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace DorleZo
{
	public class DorleZoClass
	{
		#region Properties and Fields

		/// <summary>
		/// Raised only when LicenseStatus actually changes value, and it carries the new status.
		/// </summary>
		public event EventHandler<LicenseStatus> LicenseStatusChanged;

		protected virtual void OnLicenseStatusChanged(LicenseStatus e)
		{
			LicenseStatusChanged?.Invoke(this, e);
		}

		public LicenseValidator LicenseInfo { get; private set; }

		private LicenseStatus _licenseStatus;

		public LicenseStatus LicenseStatus
		{
			get => _licenseStatus;
			private set
			{
				// Comparing first means repeated checks with the same outcome do not raise
				// LicenseStatusChanged again.
				if (_licenseStatus != value)
				{
					_licenseStatus = value;
					OnLicenseStatusChanged(value);
				}
			}
		}

		public string SoftwareName { get; private set; }
		public string SoftwareVersion { get; private set; }
		public string SoftwarePackage { get; private set; }
		public Dictionary<string, bool> SoftwareFeatures { get; private set; }

		/// <summary>
		/// Recomputed from AppID on every read, and this is the serial shown in the failure
		/// dialogs.
		/// </summary>
		public string UID { get => LicenseHandler.GenerateUID(AppID); }

		internal string ApplicationVersion;
		private string AppID;
		#endregion
		#region Constructors
		/// <summary>
		/// When folder is given, it replaces appId as the last folder name of the license
		/// directory. The constructor only prepares state and neither checks the license nor starts
		/// the timer.
		/// </summary>
		public DorleZoClass(Assembly assembly, string appId, String folder = null)
		{
			if (File.Exists(orcDocs + "\\publicKey_bak.xml"))
				File.Delete(orcDocs + "\\publicKey_bak.xml");
			if (File.Exists(orcDocs + "\\license_bak.lic"))
				File.Delete(orcDocs + "\\license_bak.lic");
			AppID = appId;
			// Builds CommonApplicationData\Soltedex\<folder or AppID>\License, which is the
			// directory every license path below is joined to with a backslash.
			string appData = string.Format(@"{0}\Soltedex\{1}\License", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folder ?? AppID);

			orcDocs = appData;
			// Ticks every five minutes, but only after CheckLicense starts it. The tick passes the
			// timer as sender, so periodic checks never show the success box.
			licensingTimer = new DispatcherTimer();
			licensingTimer.Interval = new TimeSpan(0, 5, 0);
			licensingTimer.Tick += new EventHandler(LicensingTimer_Tick);

			FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
			string version = fileVersionInfo.ProductVersion;
			// Keeps the part of AppID before its first 'v'. For appId "Appv2" and product version
			// 1.0.0, a release build gives "App v1.0.0". An id without any 'v' is kept whole.
			var appNameSplit = AppID.Split('v');
			if (IsDebug())
			{
				ApplicationVersion = appNameSplit[0] + " b" + version;
			}
			else
			{
				ApplicationVersion = appNameSplit[0] + " v" + version;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Sets the status without reading any file, and raises LicenseStatusChanged if the status
		/// was different before.
		/// </summary>
		public void ForceActivate()
		{
			LicenseStatus = LicenseStatus.VALID;
		}


		private DispatcherTimer licensingTimer;
		private SoltedexActivationKeyDialog licensingMsgBox;
		string orcDocs;


		private void LicensingTimer_Tick(object sender, EventArgs e)
		{
			Console.WriteLine("Checking license status");
			CheckLicense(licensingTimer);
		}

		/// <summary>
		/// Inspects this library's own assembly, not the one passed to the constructor. A build
		/// counts as debug only when it carries exactly one DebuggableAttribute and that attribute
		/// has both JIT optimization disabled and JIT tracking enabled.
		/// </summary>
		private static bool IsDebug()
		{
			object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(DebuggableAttribute), false);
			if (attributes != null && attributes.Length == 1)
			{
				DebuggableAttribute debuggable = attributes[0] as DebuggableAttribute;
				return debuggable.IsJITOptimizerDisabled && debuggable.IsJITTrackingEnabled;
			}
			return false;
		}

		/// <summary>
		/// Removes the hidden backup copies that CheckLicense validates, so the next check copies
		/// fresh ones from the originals.
		/// </summary>
		public void Dispose()
		{
			if (File.Exists(orcDocs + "\\publicKey_bak.xml"))
				File.Delete(orcDocs + "\\publicKey_bak.xml");
			if (File.Exists(orcDocs + "\\license_bak.lic"))
				File.Delete(orcDocs + "\\license_bak.lic");
		}

		/// <summary>
		/// The type of sender decides whether a valid license is announced, because only a Window
		/// caller gets the success box. Validation reads the _bak copies, and those are made only
		/// when absent, so an existing backup is used as it is even if the original has changed
		/// since.
		/// </summary>
		public void CheckLicense(object sender)
		{
			int run = 0;
			UnauthorizedAccessException exception = null;
			// Runs once, and runs again each time copying hit UnauthorizedAccessException. If
			// either original file is missing, it stops and validation goes ahead against whatever
			// backups exist.
			while (exception != null || run == 0)
			{
				run++;
				exception = null;
				if (File.Exists(orcDocs + "\\publicKey.xml") && File.Exists(orcDocs + "\\license.lic"))
				{
					try
					{

						if (!File.Exists(orcDocs + "\\publicKey_bak.xml"))
							File.Copy(orcDocs + "\\publicKey.xml", orcDocs + "\\publicKey_bak.xml", true);
						if (!File.Exists(orcDocs + "\\license_bak.lic"))
							File.Copy(orcDocs + "\\license.lic", orcDocs + "\\license_bak.lic", true);

						// The attributes are set on every pass, even when the backups already
						// existed.
						File.SetAttributes(orcDocs + "\\publicKey_bak.xml", FileAttributes.Hidden | FileAttributes.Temporary);
						File.SetAttributes(orcDocs + "\\license_bak.lic", FileAttributes.Hidden | FileAttributes.Temporary);
					}
					catch (UnauthorizedAccessException e)
					{
						exception = e;
					}
				}
				else
				{
					break;
				}
			}
			var tmpLicense = LicenseHandler.ValidateLicense(AppID, orcDocs + "\\publicKey_bak.xml", orcDocs + "\\license_bak.lic");
			// Stopped before any modal dialog, so no tick can start a second check while a dialog
			// is open.
			licensingTimer.Stop();
			LicenseInfo = LicenseHandler.LicenseInfo;
			LicenseStatus = tmpLicense;

			// Each failing status opens a modal dialog. EXPIRED, NOT_ACTIVATED, UNDEFINED and
			// INVALID also enable a drop area wired to the zip handlers. VALID reads the license
			// attributes instead of showing a dialog.
			switch (LicenseStatus)
			{
				//License is expired, get a new one! Contact Soltedex

				case LicenseStatus.EXPIRED:

					licensingMsgBox = new SoltedexActivationKeyDialog(
						ApplicationVersion + " - License", "License Expired",
						"This application has now expired, please contact Soltedex for further licensing options." +
						" \r\n\r\nProvide this serial below when inquiring.\r\n\r\n" + UID,
						SoltedexActivationKeyDialog.MessageBoxOption.Close, UID)
					{ AllowDropArea = true };
					licensingMsgBox.licenseDrop.Drop += MsgBox_Drop;
					licensingMsgBox.licenseDrop.DragEnter += MsgBox_DragEnter;
					licensingMsgBox.ShowDialog();
					break;

				case LicenseStatus.NOT_ACTIVATED:
					licensingMsgBox = new SoltedexActivationKeyDialog(
						ApplicationVersion + " - License", "Unlicensed Application",
						"This application is not licensed, please contact Soltedex for licensing options." +
						" \r\n\r\nProvide this serial below when inquiring.\r\n\r\n" + UID, SoltedexActivationKeyDialog.MessageBoxOption.Close, UID)
					{ AllowDropArea = true };

					licensingMsgBox.licenseDrop.Drop += MsgBox_Drop;
					licensingMsgBox.licenseDrop.DragEnter += MsgBox_DragEnter;
					licensingMsgBox.ShowDialog();
					break;

				case LicenseStatus.MULTIPLE_LICENSE:
					licensingMsgBox = new SoltedexActivationKeyDialog(
						ApplicationVersion + " - License", "Multiple License",
						"This application does not allow multiple instances using the same license! " +
						"\r\nOnly one license per copy is allowed.", SoltedexActivationKeyDialog.MessageBoxOption.Close, "");
					licensingMsgBox.ShowDialog();
					break;
				case LicenseStatus.UNAUTHORISED:
					licensingMsgBox = new SoltedexActivationKeyDialog(
						ApplicationVersion + " - License", "Unauthorised License",
						"This application is not licensed to this machine! " +
						"\r\nPlease contact Soltedex for licensing options.", SoltedexActivationKeyDialog.MessageBoxOption.Close, "");
					licensingMsgBox.ShowDialog();
					break;

				//License is undefined, must not be valid. Contact Soltedex
				case LicenseStatus.UNDEFINED:
					licensingMsgBox = new SoltedexActivationKeyDialog(ApplicationVersion + " - License"
						, "License Error", "Please contact Soltedex for technical support.", SoltedexActivationKeyDialog.MessageBoxOption.Close
						, UID)
					{ AllowDropArea = true };
					licensingMsgBox.licenseDrop.Drop += MsgBox_Drop;
					licensingMsgBox.licenseDrop.DragEnter += MsgBox_DragEnter;
					licensingMsgBox.ShowDialog();
					break;


				case LicenseStatus.INVALID:
					licensingMsgBox = new SoltedexActivationKeyDialog(ApplicationVersion + " - License"
						, "Invalid License", "Please contact Soltedex for technical support.", SoltedexActivationKeyDialog.MessageBoxOption.Close
						, UID)
					{ AllowDropArea = true };
					licensingMsgBox.licenseDrop.Drop += MsgBox_Drop;
					licensingMsgBox.licenseDrop.DragEnter += MsgBox_DragEnter;

					licensingMsgBox.ShowDialog();
					break;

				//License is VALID, show information to user

				case LicenseStatus.VALID:
					// Collects the name, package, features and version values in attribute order
					// for the success message, and skips attributes with any other key.
					var licenseFile = new List<string>();
					foreach (var item in LicenseInfo.LicenseAttributes)
					{
						switch (item.Key)
						{
							case "ApplicationName":
								SoftwareName = item.Value;
								licenseFile.Add(SoftwareName);
								break;
							case "Package":
								SoftwarePackage = item.Value;
								licenseFile.Add(SoftwarePackage);
								break;
							case "Features":
								licenseFile.Add(item.Value);
								// Each binary digit becomes one flag, numbered downward from the
								// left. For Features "1" the bytes give "10000000", so Feature8 is
								// true and Feature7 to Feature1 are false.
								var arry = HexToBinary(item.Value).ToCharArray();
								SoftwareFeatures = new Dictionary<string, bool>();
								for (int n = 0; n < arry.Length; n++)
									SoftwareFeatures.Add("Feature" + Convert.ToString(arry.Length - n), arry[n] == '1');
								// continue has the same effect as break here, because nothing
								// follows the switch inside the loop.
								continue;
							case "Version":
								SoftwareVersion = item.Value;
								licenseFile.Add(SoftwareVersion);
								break;
							default:
								continue;
						}

					}
					if (sender is Window)
					{
						SoltedexMessageBoxV2 dorleZoMsgBox = new SoltedexMessageBoxV2(ApplicationVersion + " - License"
							, "Activation Successful", string.Join(" ", licenseFile) + "\r\nhas been successfully licensed to " +
							LicenseInfo.Company + ", as a " +
							LicenseInfo.LicenseType + " license.\r\nLicense expiry " + LicenseInfo.ExpirationDate.ToShortDateString(), MessageBoxOption.Ok, 0.8);

						dorleZoMsgBox.ShowDialog();
					}
					break;
			}
			// Only a dialog that reports a false result ends the process, with exit code 0;
			// otherwise checking resumes on the timer.
			if (licensingMsgBox != null)
			{
				if (licensingMsgBox.DialogResult == false)
				{
					Environment.Exit(0);
				}
			}
			// Restarting only after the dialogs have closed times the next check from now, not
			// from when this check began.
			licensingTimer.Start();
			Console.WriteLine("Starting license timer");
		}
		/// <summary>
		/// Parses the text as a 64-bit hex number and joins the base-2 text of its eight bytes,
		/// least significant byte first on little-endian machines. Each byte's text drops leading
		/// zeros, so a zero byte adds just "0". Input that is not hex, or longer than 16 digits,
		/// makes ulong.Parse throw.
		/// </summary>
		private static string HexToBinary(string hexValue)
		{
			var num = ulong.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
			var bytes = BitConverter.GetBytes(num);
			var retVal = string.Empty;
			foreach (var b in bytes)
			{
				retVal += Convert.ToString(b, 2);
			}
			return retVal;
		}

		/// <summary>
		/// Shows the copy cursor only for dragged files, so other data keeps the default effect.
		/// </summary>
		private void MsgBox_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effects = DragDropEffects.Copy;
		}

		/// <summary>
		/// Handles each dropped file in turn, but only while a failure dialog exists. A file that
		/// is not a zip, or a zip without both entries, produces an error box and leaves the dialog
		/// open.
		/// </summary>
		private void MsgBox_Drop(object sender, DragEventArgs e)
		{
			String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
			e.Handled = true;
			foreach (string f in files)
			{
				Console.WriteLine(f);
				if (licensingMsgBox != null)
				{
					if (f.EndsWith(".zip"))
					{
						var entryNeeded = new bool[2];
						using (ZipArchive archive = ZipFile.OpenRead(f))
						{
							foreach (ZipArchiveEntry entry in archive.Entries)
							{
								// Names must match at the root of the archive, ignoring case, so a
								// file inside a subfolder of the zip does not count.
								if (entry.FullName.Equals("publicKey.xml", StringComparison.OrdinalIgnoreCase))
								{
									entryNeeded[0] = true;
								}
								if (entry.FullName.Equals("license.lic", StringComparison.OrdinalIgnoreCase))
								{
									entryNeeded[1] = true;
								}
							}
						}
						if (entryNeeded[0] && entryNeeded[1])
						{
							licensingMsgBox.Close();
							// The originals are deleted first because ExtractToDirectory throws
							// when a file it would write already exists.
							if (File.Exists(orcDocs + "\\publicKey.xml"))
							{
								File.Delete(orcDocs + "\\publicKey.xml");
							}
							if (File.Exists(orcDocs + "\\license.lic"))
							{
								File.Delete(orcDocs + "\\license.lic");
							}
							try
							{
								ZipFile.ExtractToDirectory(f, orcDocs);
							}
							catch (Exception)
							{
								// This overwrites the version prefix, so later dialog titles read
								// only " - License".
								ApplicationVersion = " - License";
								SoltedexMessageBoxV2 licenseMsgBox = new SoltedexMessageBoxV2(ApplicationVersion, "Licensing Activation Error", "There was an error creating the license files required for the application to proceed.", MessageBoxOption.Ok, 0.8);
								licenseMsgBox.ShowDialog();
							}
							// Checks again immediately, which opens a new dialog if the status
							// still fails and restarts the timer.
							CheckLicense(licensingMsgBox);
						}
						else
						{
							ApplicationVersion = " - License";
							SoltedexMessageBoxV2 licenseMsgBox = new SoltedexMessageBoxV2(ApplicationVersion, "Cannot Find Licenses", "The archive file does not contain the required license files! \r\nPlease try check and try again.", MessageBoxOption.Ok, 0.8);
							licenseMsgBox.ShowDialog();
						}
					}
					else
					{
						ApplicationVersion = " - License";
						SoltedexMessageBoxV2 licenseMsgBox = new SoltedexMessageBoxV2(ApplicationVersion, "Invalid File Format", "The license file dropped is not a valid format! \r\nPlease try check and try again.", MessageBoxOption.Ok, 0.8);
						licenseMsgBox.ShowDialog();
					}
				}
			}
		}
		#endregion
	}
}
