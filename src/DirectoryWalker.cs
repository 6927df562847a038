using System;
using System.IO;

/// <summary>
/// Walks a directory tree and reports matching files.
/// </summary>
internal sealed class DirectoryWalker
{
	public FlagRequestedHandler DirectoryVisiting;
	public ConfirmHandler FileFound;
	public PromptHandler DirectoryFound;
	public ObjectNotifier DirectoryError;
	public ErrorHandledHandler FileError;
	private EntryFilter fileFilter;
	private EntryFilter directoryFilter;
	private bool continueRunning;

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File pattern.</param>
	public DirectoryWalker(string fileFilter)
	{
		this.fileFilter = new PatternFilter(fileFilter);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File pattern.</param>
	/// <param name="directoryFilter">Directory pattern.</param>
	public DirectoryWalker(string fileFilter, string directoryFilter)
	{
		this.fileFilter = new PatternFilter(fileFilter);
		this.directoryFilter = new PatternFilter(directoryFilter);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File filter.</param>
	public DirectoryWalker(EntryFilter fileFilter)
	{
		this.fileFilter = fileFilter;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DirectoryWalker"/> class.
	/// </summary>
	/// <param name="fileFilter">File filter.</param>
	/// <param name="directoryFilter">Directory filter.</param>
	public DirectoryWalker(EntryFilter fileFilter, EntryFilter directoryFilter)
	{
		this.fileFilter = fileFilter;
		this.directoryFilter = directoryFilter;
	}

	private bool OnDirectoryError(string path, Exception exception)
	{
		ObjectNotifier handler = this.DirectoryError;
		bool handled = handler != null;
		if (handled)
		{
			ErrorEventArgs args = new ErrorEventArgs(path, exception);
			handler(this, args);
			this.continueRunning = args.ShouldContinue();
		}
		// Returning false when no handler is set makes the caller rethrow.
		return handled;
	}

	private bool OnFileError(string path, Exception exception)
	{
		ErrorHandledHandler handler = this.FileError;
		bool handled = handler != null;
		if (handled)
		{
			ErrorEventArgs args = new ErrorEventArgs(path, exception);
			handler(this, args);
			this.continueRunning = args.ShouldContinue();
		}
		return handled;
	}

	private void OnFileFound(string path)
	{
		ConfirmHandler handler = this.FileFound;
		if (handler != null)
		{
			NotificationEventArgs args = new NotificationEventArgs(path);
			handler(this, args);
			this.continueRunning = args.ShouldContinue();
		}
	}

	private void OnDirectoryVisiting(string path, bool hasMatchingFiles)
	{
		FlagRequestedHandler handler = this.DirectoryVisiting;
		if (handler != null)
		{
			FlaggedName args = new FlaggedName(path, hasMatchingFiles);
			handler(this, args);
			this.continueRunning = args.ShouldContinue();
		}
	}

	/// <summary>
	/// Walks the specified directory.
	/// </summary>
	/// <param name="directory">Directory.</param>
	/// <param name="recurse">Whether to walk subdirectories.</param>
	public void Walk(string directory, bool recurse)
	{
		// continueRunning is shared by every level of the recursion, so any handler that clears it
		// stops the whole walk; resetting it here lets the walker run again.
		this.continueRunning = true;
		this.WalkDirectory(directory, recurse);
	}

	private void WalkDirectory(string directory, bool recurse)
	{
		try
		{
			string[] files = Directory.GetFiles(directory);
			bool hasMatchingFiles = false;
			for (int i = 0; i < files.Length; i++)
			{
				if (!this.fileFilter.IsMatch(files[i]))
				{
					// Non-matching entries are nulled in place so the second pass skips them
					// without testing the filter again.
					files[i] = null;
				}
				else
				{
					hasMatchingFiles = true;
				}
			}

			// Visiting is reported even when no file matches, and the handler can end the walk
			// before any file is reported.
			this.OnDirectoryVisiting(directory, hasMatchingFiles);
			if (this.continueRunning && hasMatchingFiles)
			{
				foreach (string file in files)
				{
					try
					{
						if (file != null)
						{
							this.OnFileFound(file);
							if (!this.continueRunning)
							{
								break;
							}
						}
					}
					catch (Exception exception)
					{
						if (!this.OnFileError(file, exception))
						{
							// With no file error handler the exception reaches the outer catch and
							// is reported as a directory error.
							throw;
						}
						if (!this.continueRunning)
						{
							break;
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			if (!this.OnDirectoryError(directory, exception))
			{
				throw;
			}
		}

		// Subdirectories are still listed after a failure to list files, as long as the error
		// handler allowed the walk to continue.
		if (this.continueRunning && recurse)
		{
			try
			{
				string[] directories = Directory.GetDirectories(directory);
				foreach (string subdirectory in directories)
				{
					// A null directory filter means every subdirectory is visited.
					if (this.directoryFilter == null || this.directoryFilter.IsMatch(subdirectory))
					{
						this.WalkDirectory(subdirectory, true);
						if (!this.continueRunning)
						{
							break;
						}
					}
				}
			}
			catch (Exception exception)
			{
				if (!this.OnDirectoryError(directory, exception))
				{
					throw;
				}
			}
		}
	}
}
