/*
 * Copies the files that match the resolved source pattern into the directory of the resolved
 * destination, walking subdirectories, and records what it copied so Undo can reverse it. Execute
 * resolves and normalizes the paths, creates the destination directory or notes that it already
 * existed, and hands the work to CopyFilesInDirectoryRecursively, which copies each file through
 * CopyFileSafe with retries. The recorded DestinationFilePaths, SourceFilePaths and
 * DestinationDirectoryExisted are the state Undo relies on, so Execute must run before Undo. When
 * offline installer files are being collected, nothing is copied.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dorvara.Web.Installer.Script.Actions
{
	public sealed class CopyFile
        : Action
    {
		string source;
		string destination;

		/// <summary>
		/// The source file that needs to be copied inside the installer.
		/// </summary>
		[XmlAttribute]
		public string Source 
		{ 
			get { return source; } 
			set { source = value; } 
		}

		/// <summary>
		/// Variables are replaced on every call, so each use in Execute and in the messages
		/// resolves the source again.
		/// </summary>
		public string ResolvedSource()
		{
			return Parent.ReplaceVariables( Source);
		}

		/// <summary>
		/// The destination path where the copied file.
		/// </summary>
		[XmlAttribute]
		public string Destination
		{
			get { return destination; }
			set { destination = value; }
		}

        /// <summary>
        /// Paired by index with sourceFilePaths, since both lists get one entry per copied file in
        /// the same loop step; Undo depends on that pairing.
        /// </summary>
        string[] destinationFilePaths;

        public string[] DestinationFilePaths
        {
            get { return destinationFilePaths; }
            set { destinationFilePaths = value; }
        }

        string[] sourceFilePaths;

        public string[] SourceFilePaths
        {
            get { return sourceFilePaths; }
            set { sourceFilePaths = value; }
        }

		public string ResolvedDestination()
		{
			return Parent.ReplaceVariables(Destination);
		}

        /// <summary>
        /// Execute only ever sets this to true; Undo reads it to decide whether an emptied
        /// destination directory may be removed.
        /// </summary>
        bool destinationDirectoryExisted;

        /// <summary>
        /// Boolean value that is set during installation when
        /// the directory of the destination file already exists.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool DestinationDirectoryExisted
        {
            get { return destinationDirectoryExisted; }
            set { destinationDirectoryExisted = value; }
        }

        /// <summary>
        /// Tries the copy up to tryCount times, sleeping one second after each IOException, and
        /// rethrows the last one if every attempt fails. With tryCount 5 that is at most five
        /// attempts and about five seconds of waiting. The placeholder exception only makes the
        /// loop start; with tryCount of zero or less it is thrown without any attempt.
        /// </summary>
        private static void CopyFileSafe( FileInfo file, string destinationFile, bool overwriteExisting, int tryCount )
        {
            int tries = 0;
            IOException ex = new IOException("no exception to handle");
            while (ex != null && tries++ < tryCount)
            {
                try
                {
                    file.CopyTo(destinationFile, overwriteExisting);
                    ex = null;
                }
                catch (IOException e)
                {
                    Thread.Sleep(1000);
                    ex = e;
                }
            }
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Retries on IOException and UnauthorizedAccessException, one second apart. ex is cleared
        /// before the directory step, so a failure there also triggers a retry; deleting the
        /// already removed file again does not throw, and the empty-directory check runs again.
        /// </summary>
        private static void DeleteFileSafe(string filePath, bool deleteEmptyDirectory, int tryCount)
        {
            int tries = 0;
            Exception ex = new Exception("no exception to handle");
            // The file is gone, we also need to remove the directory it was in.
            // Unless the directory existed before hand.
            string directoryPath = Path.GetDirectoryName(filePath);

            while (ex != null && tries++ < tryCount)
            {
                try
                {
                    File.Delete(filePath);
                    ex = null;

                    if (deleteEmptyDirectory && Directory.GetFiles(directoryPath).Length == 0)
                        Directory.Delete(directoryPath, true);
                }
                catch (IOException ioe)
                {
                    Thread.Sleep(1000);
                    ex = ioe;
                }
                catch (UnauthorizedAccessException ue)
                {
                    Thread.Sleep(1000);
                    ex = ue;
                }
            }
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// searchPattern filters both files and subdirectories at the top level only. Deeper levels
        /// always copy every file with its own name and overwrite existing files. overwriteName,
        /// when set, replaces each top-level file's name at the target.
        /// </summary>
        static void CopyFilesInDirectoryRecursively(DirectoryInfo directory, DirectoryInfo targetDirectory, List<string> savedSourceFileList, List<string> destinationFileList, bool overwriteExisting, string searchPattern, string overwriteName, bool recursiveSearch)
        {
            foreach (FileInfo file in directory.GetFiles(searchPattern))
            {
                // For example, a.dll copied into C:\App becomes C:\App\b.dll when overwriteName is
                // b.dll, and C:\App\a.dll when overwriteName is null.
                string destinationFilePath = Path.Combine(targetDirectory.FullName, overwriteName ?? file.Name);

                CopyFileSafe(file, destinationFilePath, overwriteExisting, 5);

                if (savedSourceFileList != null)
                    savedSourceFileList.Add(file.FullName);

                if (destinationFileList != null)
                    destinationFileList.Add(destinationFilePath);
            }

            if (recursiveSearch)
                foreach (DirectoryInfo childDirectory in directory.GetDirectories(searchPattern))
                {
                    // Reuses an existing target subdirectory of the same name, otherwise creates
                    // it, so the source tree shape is reproduced.
                    DirectoryInfo[] targetDirectories = targetDirectory.GetDirectories(childDirectory.Name);
                    var targetChildDirectory = targetDirectories.Length > 0 ? targetDirectories.First() : null;
                    if (targetChildDirectory == null)
                        targetChildDirectory = targetDirectory.CreateSubdirectory(childDirectory.Name);

                    CopyFilesInDirectoryRecursively(childDirectory, targetChildDirectory, savedSourceFileList, destinationFileList, true, "*.*", null, true);
                }
        }

        public override void Execute()
		{
            // Don't copy anything when making an offline installer
            if (Root.CollectingOfflineInstallerFiles)
                return;

            string destinationPath;
			string fileName;
			string fileDir;

			destinationPath = ResolvedDestination();
			// For example, "../data/x.txt" becomes "..\data\x.txt" and then the value of
			// HelperFunctions.UserDirectory followed by "data\x.txt".
			destinationPath = destinationPath.Replace('/', '\\').Trim().Replace("..\\",HelperFunctions.UserDirectory);
			fileDir = Path.GetDirectoryName(destinationPath);
			fileName = Path.GetFileName(destinationPath);

			// The directory is created before any copy. When it already exists, the flag keeps
			// Undo from deleting it.
			if( !Directory.Exists( fileDir))
				Directory.CreateDirectory( fileDir);
            else
                DestinationDirectoryExisted = true;

			if(TemporaryDirectory == null)
				throw new NullReferenceException("Temporary directory is null. Cannot copy file "+ ResolvedSource());

			bool usingTemporaryDirectory;
			// When this reports the temporary directory, the source paths are not kept, so Undo
			// only deletes the copies.
			DirectoryInfo sourceDirectory = GetAbsoluteDirectory(ResolvedSource(), out usingTemporaryDirectory);
            DirectoryInfo destinationDirectory = new DirectoryInfo(fileDir);

            List<string> savedSourceFileList = new List<string>();
            List<string> destinationFileList = new List<string>();

            // A real file name in the destination renames the copied file. For example, "C:\App\"
            // gives an empty name and keeps the source names, while "C:\App\run.exe" copies to
            // run.exe.
            bool overwriteFile = fileName != null && fileName != string.Empty && fileName != ".\\" && fileName != "*.*";
            // The pattern is the file-name part of the resolved source, for example "*.dll".
            CopyFilesInDirectoryRecursively(sourceDirectory, destinationDirectory,
                                            savedSourceFileList, destinationFileList, true, 
                                            Path.GetFileName(ResolvedSource()), overwriteFile ? fileName : null, true);

            // No matching file is treated as an error, and the message lists the files present in
            // the temporary directory to help locate the problem.
            if (savedSourceFileList.Count > 0)
            {
                DestinationFilePaths = destinationFileList.ToArray();
                if (!usingTemporaryDirectory)
                {
                    SourceFilePaths = savedSourceFileList.ToArray();
                }
            }
            else
            {
                throw new ApplicationException("Could not find any files matching " + ResolvedSource() +
                                               " starting from root directory " + Environment.CurrentDirectory +
                                               " with extracted files location " + TemporaryDirectory +
                                               " files there are[" + string.Join(", " , Directory.GetFiles(TemporaryDirectory).Select(filePath => Path.GetFileName(filePath)).ToArray()) + "]");
            }
        }

        [XmlIgnore]
		internal override string ExecuteMessage
		{
			get { 
				 return "Copying " + ResolvedSource() + " to " + ResolvedDestination(); 
			}
		}

		/// <summary>
		/// A null DestinationFilePaths means Execute recorded nothing, so there is nothing to
		/// reverse.
		/// </summary>
		public override void Undo()
		{
            if (DestinationFilePaths == null)
                return;

            if (SourceFilePaths != null)
            {
                // Destination files that no longer exist are skipped. Each remaining one is moved
                // back by removing the old source, copying the destination over it and then
                // deleting the destination.
                for (int idx = 0; idx < DestinationFilePaths.Length; ++idx)
                {
                    if (!File.Exists(DestinationFilePaths[idx]))
                        continue;

                    if (File.Exists(SourceFilePaths[idx]))
                    {
                        DeleteFileSafe(SourceFilePaths[idx], false, 5);
                    }

                    // Move destination back where it was in the first place.
                    CopyFileSafe(new System.IO.FileInfo(DestinationFilePaths[idx]), SourceFilePaths[idx], true, 5);

                    // The destination directory is removed only if Execute created it and it now
                    // holds no files.
                    DeleteFileSafe(DestinationFilePaths[idx], !DestinationDirectoryExisted, 5);
                }
            }
            else
            {
                // Files that came from the temporary directory have no source to restore, so their
                // copies are simply deleted.
                foreach ( var filePath in DestinationFilePaths)
                {
                    if (!File.Exists(filePath))
                        continue;

                    DeleteFileSafe(filePath, !DestinationDirectoryExisted, 5);
                }
            }
		}
        
        [XmlIgnore]
		internal override string UndoMessage
		{
			get { return "Deleting copied file " + ResolvedSource() + " to " + ResolvedDestination(); }
		}
	}
}
