/*
 * Shares one chosen folder over TCP from a WPF window. The start button or the tray menu parses
 * the host and port from the view model and calls Start, which listens and accepts clients in a
 * loop. Each client is served on a pool task that reads an Int32 action code and any arguments,
 * then answers through the binary writer. A session must send GET_FILE before SEEK,
 * GET_FILE_LENGTH or REQUEST_BLOCK, since those act on the file stream GET_FILE opens. A
 * one-second timer turns byte counters shared by every session into rate text, a FileSystemWatcher
 * refreshes the folder lists, and minimizing hides the window behind a tray icon whose Start and
 * Stop items follow IsRunning.
 */
using bosxixi.ScorpioPlayer.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ScorpioNetworkStreaming
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created by each Start call; its callback fires every second to publish the transfer
        /// rates.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Holds BasePath, HostName and Port, and is also the window's DataContext, so sessions
        /// read BasePath from it on every request.
        /// </summary>
        private ViewModel ViewModel;
        /// <summary>
        /// Replaced whenever a folder is picked; it raises Changed for the base folder and its
        /// subdirectories.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;
        private bool isRunning;
        /// <summary>
        /// Tray icon built in the constructor; IsRunning checks it for null because the setter
        /// touches its menu.
        /// </summary>
        private System.Windows.Forms.NotifyIcon ni;
        /// <summary>
        /// Keeps the tray menu in step with the listener: Start is enabled only while stopped and
        /// Stop only while running.
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                isRunning = value;
                if (ni != null)
                {
                    // Items are found by their Text, so First throws InvalidOperationException if
                    // a menu item is renamed.
                    var start = ni.ContextMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>().First(c => c.Text == "Start");
                    if (value)
                    {
                        start.Enabled = false;
                    }
                    else
                    {
                        start.Enabled = true;
                    }
                    var stop = ni.ContextMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>().First(c => c.Text == "Stop");
                    if (!value)
                    {
                        stop.Enabled = false;
                    }
                    else
                    {
                        stop.Enabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Builds the view model, the tray icon and its menu, then sets IsRunning to false so the
        /// menu starts in the stopped state.
        /// </summary>
        public MainWindow()
        {
            ViewModel = new ViewModel();
            // Set before InitializeComponent so the XAML bindings resolve against the view model
            // from the start.
            this.DataContext = ViewModel;
            this.InitializeComponent();
            this.MouseDown += Window_MouseDown;
            ni = new System.Windows.Forms.NotifyIcon();
            using (var iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ScorpioNetworkStreaming;component/LockScreenLogo.scale-125.ico")).Stream)
            {
                ni.Icon = new System.Drawing.Icon(iconStream);
            }
            // Stays hidden until OnStateChanged sees the window minimized.
            ni.Visible = false;
            // Double-clicking the tray icon restores the window and hides the icon again, the
            // reverse of OnStateChanged.
            ni.DoubleClick +=
                delegate (object sender, EventArgs args)
                {
                    this.Show();
                    this.WindowState = WindowState.Normal;
                    ni.Visible = false;
                };
            // The Start, Stop and Auto Startup handlers look these items up by text, so the
            // captions here must match those lookups.
            ni.ContextMenu = new System.Windows.Forms.ContextMenu(
                new System.Windows.Forms.MenuItem[]
                {
               new System.Windows.Forms.MenuItem("Show Window", delegate (object s,EventArgs args)
                {
                    // Acts only while minimized, because otherwise the window is already visible.
                    if (this.WindowState==WindowState.Minimized)
                    {
                        this.Show();
                        this.WindowState = WindowState.Normal;
                        ni.Visible = false;
                    }
                }),
               new System.Windows.Forms.MenuItem("Start", delegate (object s,EventArgs args)
                {
                    // Passes null event args; startButton_Click does not read them.
                    startButton_Click(this, null);
                }),
               new System.Windows.Forms.MenuItem("Stop", delegate (object s,EventArgs args)
                {
                    stopButton_Click(this, null);
                }),
               new System.Windows.Forms.MenuItem("Show Window", delegate (object s,EventArgs args)
                {
                    if (this.WindowState==WindowState.Minimized)
                    {
                        this.Show();
                        this.WindowState = WindowState.Normal;
                        ni.Visible = false;
                    }
                }),
                 new System.Windows.Forms.MenuItem("Auto Startup", delegate (object s,EventArgs args)
                {
                    // Toggles the startup registration through StartUpManager and mirrors the new
                    // state in the item's check mark.
                    if (StartUpManager.IsAutoStart)
                    {
                        StartUpManager.RemoveFromStartUp();
                        StartUpManager.IsAutoStart = false;
                        ni.ContextMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>().First(c => c.Text == "Auto Startup").Checked = false;
                    }
                    else
                    {
                        StartUpManager.AddInStartUp();
                        StartUpManager.IsAutoStart = true;
                        ni.ContextMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>().First(c => c.Text == "Auto Startup").Checked = true;
                    }
                }),

               new System.Windows.Forms.MenuItem("Exit", delegate (object s,EventArgs args)
                {
                   // Disposing the icon removes it from the notification area before the process
                   // exits.
                   ni.Dispose();
                   System.Environment.Exit(0);
                })
                });

            // Loaded is used so the list boxes exist when the folder lists are first filled.
            this.Loaded += MainWindow_Loaded;
            IsRunning = false;
        }

        /// <summary>
        /// Starts watching only when the saved base folder exists; otherwise the lists stay empty
        /// until a folder is picked.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(ViewModel.BasePath))
            {
                fileSystemWatcher = new FileSystemWatcher(ViewModel.BasePath);
                fileSystemWatcher.EnableRaisingEvents = true;
                fileSystemWatcher.IncludeSubdirectories = true;
                fileSystemWatcher.Changed += FileSystemWatcher_Changed;
                // Calling the handler directly fills the lists at once instead of waiting for the
                // first change; the handler ignores its null args.
                FileSystemWatcher_Changed(this, null);
            }

        }

        /// <summary>
        /// Returns the first IPv4 address in the host's DNS entry, in the order DNS lists them, and
        /// throws when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Minimizing hides the window and shows the tray icon; the base call still raises
        /// StateChanged.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.Hide();
                ni.Visible = true;
            }

            base.OnStateChanged(e);
        }

        /// <summary>
        /// async void: the call returns at the first await, and the accept loop ends only through
        /// an exception, which the catch blocks below turn into a stopped state.
        /// </summary>
        public async void Start(IPAddress localAddr, int port)
        {
            try
            {
                server = new ActiveTcpListener(localAddr, port);
                server.Start();
                // These counters are captured by the timer callback and by every session task, so
                // each figure is a total for all clients.
                int bytesOut = 0;
                int bytesIn = 0;
                // First tick after one second, then every second; each tick shows the bytes
                // counted since the last tick and resets the counter. For example, 1,572,864 bytes
                // is 1536 kB, over 1024, so it shows 1572864 / 1048576 = "1.5 MB/s", while 512,000
                // bytes shows "500.0 kB/s".
                timer = new Timer(async (object c) =>
                {
                    // The timer callback runs on a pool thread, so the text blocks are updated and
                    // the counters reset on the UI thread.
                    await Dispatcher.InvokeAsync(() =>
                    {
                        if (bytesOut / 1024d > 1024)
                        {
                            bytesOutPerSec.Text = (bytesOut / 1024d / 1024d).ToString("0.0") + " MB/s";
                            bytesOut = 0;
                        }
                        else
                        {
                            bytesOutPerSec.Text = (bytesOut / 1024d).ToString("0.0") + " kB/s";
                            bytesOut = 0;
                        }
                        if (bytesIn / 1024d > 1024)
                        {
                            bytesInPerSec.Text = (bytesIn / 1024d / 1024d).ToString("0.0") + " MB/s";
                            bytesIn = 0;
                        }
                        else
                        {
                            bytesInPerSec.Text = (bytesIn / 1024d).ToString("0.0") + " kB/s";
                            bytesIn = 0;
                        }
                    });
                }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                statusTextBlock.Text = $"listening on port: {localAddr}:{port}";
                WriteLine("waiting for connection...");

                // Disables the tray Start item and enables Stop.
                IsRunning = true;

                statusBar.Visibility = Visibility.Visible;
                bytesPerSecGrid.Visibility = Visibility.Visible;
                while (true)
                {
                    // The await resumes on the UI thread; handing each client to Task.Run lets the
                    // loop return to accepting at once.
                    var client = await server.AcceptTcpClientAsync();
                    // The task is not awaited, so an exception in a session ends only that task
                    // and never reaches the catch blocks of Start.
                    Task.Run(() =>
                    {
                        // Task.CurrentId is the id of this session's task, so the connect and
                        // disconnect lines carry the same number.
                        WriteLine($"session #{Task.CurrentId} connected.");
                        var stream = client.GetStream(); // 如果有挂起的连接，GetStream() 方法返回网络流，以允许一个发送和接收数据

                        // Reader and writer wrap the same network stream; each request is read in
                        // full before its reply is written.
                        BinaryReader2 reader = new BinaryReader2(stream);
                        BinaryWriter2 writer = new BinaryWriter2(stream);
                        // One open file per session, replaced by each GET_FILE and read by SEEK,
                        // GET_FILE_LENGTH and REQUEST_BLOCK.
                        FileStream file = null;
                        BinaryReader fileReader = null;
                        int action;
                        // Every request starts with an Int32 action code; Disconnect ends the
                        // loop, and codes that match no case get no reply.
                        while ((action = reader.ReadInt32()) != (int)SocketAction.Disconnect)
                        {
                            // Checked once per request, so open sessions notice a stopped listener
                            // at their next request.
                            if (!server.IsActive)
                            {
                                throw new ObjectDisposedException("server stopped.");
                            }
                            switch ((SocketAction)action)
                            {
                                // Replies with the server info as JSON; nothing more is read from
                                // the stream for this action.
                                case SocketAction.VERIFY_TOKEN:
                                    {
                                        string str = Newtonsoft.Json.JsonConvert.SerializeObject(new ScorpioStreamingServerInfo
                                        {
                                            Version=2,
                                            Platform = "Windows_WPF"
                                        });

                                        writer.Write(str, ref bytesOut);
                                        writer.Flush();
                                    }
                                    break;
                                case SocketAction.SEEK:
                                    {
                                        // Reads a UInt64 offset and moves the open file there; no
                                        // reply is sent.
                                        ulong position = reader.ReadUInt64();
                                        file.Position = (long)position;
                                    }
                                    break;
                                case SocketAction.GET_FILE_LENGTH:
                                    // Replies with the length as 8 raw bytes; the counter is
                                    // raised by hand because this Write overload takes no counter.
                                    writer.Write((ulong)file.Length);
                                    bytesOut += 8;
                                    writer.Flush();
                                    break;
                                case SocketAction.REQUEST_BLOCK:
                                    {
                                        // Reads a UInt32 length; the reply is always exactly that
                                        // many bytes, and a short tail is zero-padded. For a
                                        // 1000-byte file at position 900 and length 256, blockSize
                                        // is 100, so 100 bytes are copied into a 256-byte array
                                        // and 156 zeros follow, while bytesOut counts only 100.
                                        uint length = reader.ReadUInt32();
                                        // Reading advances file.Position, so back-to-back requests
                                        // return consecutive blocks without a SEEK.
                                        fileReader = new BinaryReader(file);
                                        uint blockSize = (uint)Math.Min(file.Length - file.Position, length);
                                        if (length == blockSize)
                                        {
                                            var buffer = fileReader.ReadBytes((int)length);

                                            writer.Write(buffer);
                                            bytesOut += buffer.Length;
                                            writer.Flush();
                                        }
                                        else
                                        {
                                            var block = fileReader.ReadBytes((int)blockSize);
                                            var result = new byte[length];
                                            block.CopyTo(result, 0);

                                            writer.Write(result);
                                            bytesOut += block.Length;
                                            writer.Flush();
                                        }
                                    }
                                    break;
                                case SocketAction.GET_ALL_FILES_INFO_IN_ROOT:
                                    {
                                        // Lists only files directly in the base folder; Folder and
                                        // FullName are left unset for these entries.
                                        var str = Newtonsoft.Json.JsonConvert.SerializeObject(Directory.GetFiles(ViewModel.BasePath).Select(c => new FileInfo(c)).Select(c => new ScorpioServerFile
                                        {
                                            Name = c.Name,
                                            FileType = c.Extension,
                                            ContentType = c.Extension.GetContentType()
                                        }));

                                        writer.Write(str, ref bytesOut);
                                        writer.Flush();
                                    }
                                    break;
                                case SocketAction.GET_FILE:
                                    {
                                        // Closes the previous file first, so a session holds at
                                        // most one open file.
                                        if (file != null)
                                        {
                                            file.Dispose();
                                            file = null;
                                        }
                                        // The request carries a JSON ScorpioServerFile. A FullName
                                        // is confined by InBasePath, a Folder is matched against
                                        // the direct subfolders of the base, and otherwise Name is
                                        // matched in the base itself.
                                        var json = reader.ReadString(ref bytesIn);
                                        var serverFile = Newtonsoft.Json.JsonConvert.DeserializeObject<ScorpioServerFile>(json);
                                        if (serverFile.FullName != null)
                                            file = new FileInfo(InBasePath(serverFile.FullName)).OpenRead();
                                        else if (!string.IsNullOrEmpty(serverFile.Folder))
                                        {
                                            // Names are compared with ordinal ==, so case must
                                            // match; First throws when nothing matches, which ends
                                            // the session.
                                            file = Directory.GetDirectories(ViewModel.BasePath).Select(c => new DirectoryInfo(c)).First(c => c.Name == serverFile.Folder).GetFiles().First(c => c.Name == serverFile.Name).OpenRead();
                                        }
                                        else
                                        {
                                            file = Directory.GetFiles(ViewModel.BasePath).Select(c => new FileInfo(c)).First(c => c.Name == serverFile.Name).OpenRead();
                                        }
                                    }
                                    break;
                                case SocketAction.GET_ALL_SUBTITLES:
                                    {
                                        // Subtitles are files in the video's folder whose names
                                        // contain the video name with its extension removed and
                                        // whose extension IsSubtitleType accepts. For "Movie.mkv"
                                        // with FileType ".mkv" the key is "Movie", so
                                        // "Movie.en.srt" matches.
                                        var json = reader.ReadString(ref bytesIn);
                                        var serverFile = Newtonsoft.Json.JsonConvert.DeserializeObject<ScorpioServerFile>(json);
                                        IEnumerable<FileInfo> subtitles;
                                        if (serverFile.FullName != null)
                                        {
                                            subtitles = new FileInfo(InBasePath(serverFile.FullName)).Directory.GetFiles().Where(c => c.Name.Contains(serverFile.Name.Replace(serverFile.FileType, string.Empty))).Where(c => c.Extension.IsSubtitleType());
                                        }
                                        else if (!string.IsNullOrEmpty(serverFile.Folder))
                                        {
                                            subtitles = Directory.GetDirectories(ViewModel.BasePath).Select(c => new DirectoryInfo(c)).First(c => c.Name == serverFile.Folder).GetFiles().Where(c => c.Name.Contains(serverFile.Name.Replace(serverFile.FileType, string.Empty))).Where(c => c.Extension.IsSubtitleType());
                                        }
                                        else
                                        {
                                            subtitles = Directory.GetFiles(ViewModel.BasePath).Select(c => new FileInfo(c)).Where(c => c.Name.Contains(serverFile.Name.Replace(serverFile.FileType, string.Empty))).Where(c => c.Extension.IsSubtitleType());
                                        }
                                        // Each subtitle is sent whole, Base64-encoded, in one JSON
                                        // array; with no matches the array is empty.
                                        List<SubtitlePackage> packages = new List<SubtitlePackage>();
                                        foreach (FileInfo item in subtitles)
                                        {
                                            SubtitlePackage package = new SubtitlePackage
                                            {
                                                Base64 = Convert.ToBase64String(File.ReadAllBytes(item.FullName)),
                                                Name = item.Name
                                            };
                                            packages.Add(package);
                                        }
                                        var str = Newtonsoft.Json.JsonConvert.SerializeObject(packages);
                                        writer.Write(str, ref bytesOut);
                                        writer.Flush();
                                    }
                                    break;
                                case SocketAction.GET_ALL_FOLDERS:
                                    {
                                        // Lists direct subfolders of the base; HasSubFolder uses
                                        // EnumerateDirectories().Any(), which stops at the first
                                        // child directory.
                                        var str = Newtonsoft.Json.JsonConvert.SerializeObject(Directory.GetDirectories(ViewModel.BasePath).Select(c => new DirectoryInfo(c)).Select(c => new ScorpioServerFolder
                                        {
                                            Name = c.Name,
                                            FullName = c.FullName,
                                            HasSubFolder = c.EnumerateDirectories().Any()
                                        }));
                                        writer.Write(str, ref bytesOut);
                                        writer.Flush();
                                    }
                                    break;
                                case SocketAction.GET_ALL_FOLDERS_IN_SUBFOLDER:
                                    {
                                        // The folder path from the client goes through InBasePath,
                                        // which throws UnauthorizedAccessException and ends the
                                        // session when it lies outside the base.
                                        var str = Newtonsoft.Json.JsonConvert.SerializeObject(Directory.GetDirectories(InBasePath(reader.ReadString(ref bytesIn))).Select(c => new DirectoryInfo(c)).Select(c => new ScorpioServerFolder
                                        {
                                            Name = c.Name,
                                            FullName = c.FullName,
                                            HasSubFolder = c.EnumerateDirectories().Any()
                                        }));
                                        writer.Write(str, ref bytesOut);
                                        writer.Flush();
                                    }
                                    break;
                                case SocketAction.GET_ALL_FILES:
                                    {
                                        // The argument is either an existing directory path or the
                                        // name of a direct subfolder of the base.
                                        var path = reader.ReadString(ref bytesIn);
                                        // A relative path is tested against the process's current
                                        // directory.
                                        if (Directory.Exists(path))
                                        {
                                            // InBasePath throws here before any listing when the
                                            // path lies outside the base folder.
                                            var folder = new DirectoryInfo(InBasePath(path));
                                            var str = Newtonsoft.Json.JsonConvert.SerializeObject(Directory.GetFiles(path).Select(c => new FileInfo(c)).Select(c => new ScorpioServerFile
                                            {
                                                Name = c.Name,
                                                ContentType = c.Extension.GetContentType(),
                                                FileType = c.Extension,
                                                Folder = folder.Name,
                                                FullName = c.FullName
                                            }));
                                            writer.Write(str, ref bytesOut);
                                        }
                                        else
                                        {
                                            // Fallback treats the argument as a subfolder name;
                                            // First throws when no subfolder has that name.
                                            var folder = Directory.GetDirectories(ViewModel.BasePath).Select(c => new DirectoryInfo(c)).First(c => c.Name == path);
                                            var str = Newtonsoft.Json.JsonConvert.SerializeObject(folder.GetFiles().Select(c => new ScorpioServerFile
                                            {
                                                Name = c.Name,
                                                ContentType = c.Extension.GetContentType(),
                                                FileType = c.Extension,
                                                Folder = folder.Name,
                                                FullName = c.FullName
                                            }));
                                            writer.Write(str, ref bytesOut);
                                        }
                                    }
                                    break;
                            }
                        }

                        // Reached only when the client sends Disconnect; any exception skips this
                        // line.
                        WriteLine($"session #{Task.CurrentId} disconnected.");
                    });
                }
            }


            catch (System.Net.Sockets.SocketException ex)
            {
                // Of all socket errors, only an address already in use is shown in a message box.
                if (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            catch (System.ObjectDisposedException)
            {
                // Reached when the listener is disposed, for example by the Stop button while
                // AcceptTcpClientAsync is pending; it closes the socket and marks the server
                // stopped.
                server?.Stop();
                server?.Server.Close();
                server?.Server.Dispose();
                statusTextBlock.Text = string.Empty;
                statusTextBlock.Text = "stopped";
                // Re-enables the tray Start item and disables Stop.
                IsRunning = false;
            }
            catch (Exception ex)
            {
                // Any other error is shown in the status bar and a message box, then the listener
                // is torn down the same way.
                statusTextBlock.Text = "Exception: " + ex.Message;
                System.Windows.MessageBox.Show(ex.Message);
                server?.Stop();
                server?.Server.Close();
                server?.Server.Dispose();
                statusTextBlock.Text = string.Empty;
                statusTextBlock.Text = "stopped";
                IsRunning = false;
            }


        }
        /// <summary>
        /// Appends a line and clears the whole box after delay milliseconds. Each call schedules
        /// its own clear, so with calls at 0 s and 4 s both lines vanish at 5 s.
        /// </summary>
        private void WriteLine(string message,int delay=5000)
        {
            // Dispatched because session tasks and the watcher call this from pool threads.
            this.Dispatcher.InvokeAsync(() =>
            {
                messageTextBlock.Text += message + Environment.NewLine;
            });
            Task.Run(async () =>
            {
                await Task.Delay(delay);
                await Dispatcher.InvokeAsync(() =>
                {
                    messageTextBlock.Text = string.Empty;
                });
            });
        }

        /// <summary>
        /// The full path of a path that a client sends, refused unless it lies in the shared folder.
        /// </summary>
        private string InBasePath(string path)
        {
            // GetFullPath resolves ".." segments and resolves relative paths against the current
            // directory before the prefix test.
            var fullPath = Path.GetFullPath(path);
            // The trailing separator keeps C:\Media from admitting C:\Media2\x; it also means the
            // base folder itself, given without a trailing separator, is refused.
            var basePath = Path.GetFullPath(ViewModel.BasePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Compared case-insensitively, matching Windows file name rules.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException($"{path} is outside the shared folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// Shared by Start, the Stop handler and the session tasks; each Start replaces it with a
        /// new listener.
        /// </summary>
        private ActiveTcpListener server;
        /// <summary>
        /// An empty HostName binds to every interface, and an unparsable one shows the
        /// FormatException message and returns without starting.
        /// </summary>
        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            var addressToUse = ViewModel.HostName;
            IPAddress localAddr;
            try
            {
                if (!string.IsNullOrEmpty(addressToUse))
                {
                    localAddr = IPAddress.Parse(addressToUse);
                }
                else
                {
                    localAddr = IPAddress.Any;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }

            // Start returns at its first await, so the window stays responsive while it listens.
            Start(localAddr, ViewModel.Port);
        }

        /// <summary>
        /// Lets the user choose the shared folder, then points BasePath, a new watcher and the
        /// lists at it.
        /// </summary>
        private void pickButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            dialog.Title = "My Title";
            dialog.IsFolderPicker = true;
            dialog.InitialDirectory = ViewModel.BasePath;

            dialog.AddToMostRecentlyUsedList = false;
            dialog.AllowNonFileSystemItems = false;
            dialog.DefaultDirectory = ViewModel.BasePath;
            dialog.EnsureFileExists = true;
            dialog.EnsurePathExists = true;
            dialog.EnsureReadOnly = false;
            dialog.EnsureValidNames = true;
            dialog.Multiselect = false;
            dialog.ShowPlacesList = true;

            if (dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                var folder = dialog.FileName;

                // Open sessions read BasePath on each request, so they use the new folder from
                // their next request.
                ViewModel.BasePath = folder;
                fileSystemWatcher = new FileSystemWatcher(folder);
                fileSystemWatcher.EnableRaisingEvents = true;
                fileSystemWatcher.IncludeSubdirectories = true;
                fileSystemWatcher.Changed += FileSystemWatcher_Changed;
                // Fills the lists right away rather than waiting for a change in the new folder.
                FileSystemWatcher_Changed(this, null);
            }
        }

        /// <summary>
        /// Watcher events arrive on pool threads, so the handler re-runs itself on the UI thread
        /// before touching the list boxes.
        /// </summary>
        private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => FileSystemWatcher_Changed(sender, e));
                return;
            }
            try
            {
                // Both lists show only the top level of the base folder; errors such as a missing
                // folder are shown through WriteLine.
                filesListBox.ItemsSource = Directory.GetFiles(ViewModel.BasePath).Select(c => new FileInfo(c)).Select(c => new ScorpioServerFile
                {
                    Name = c.Name,
                    FileType = c.Extension,
                    ContentType = c.Extension.GetContentType()
                });
                foldersListBox.ItemsSource = Directory.GetDirectories(ViewModel.BasePath).Select(c => new DirectoryInfo(c)).Select(c => new ScorpioServerFolder
                {
                    Name = c.Name
                });
            }
            catch (Exception ex)
            {
                WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Stopping the listener makes the pending accept in Start throw, and Start's catch then
        /// sets IsRunning to false and shows "stopped".
        /// </summary>
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            server?.Stop();
            server?.Server.Close();
            server?.Server.Dispose();
            statusTextBlock.Text = string.Empty;
        }

        /// <summary>
        /// Dragging with the left button anywhere on the window moves it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// A selected folder with files shows them in the folder tab and switches the pivot to
        /// index 2; an empty folder, another item or a cleared selection hides the tab.
        /// </summary>
        private void foldersListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is ScorpioServerFolder folder)
                {
                    // The folder is matched by name among the direct subfolders of the base; First
                    // throws if it was removed after the list was built.
                    var files = Directory.GetDirectories(ViewModel.BasePath).Select(c => new DirectoryInfo(c)).First(c => c.Name == folder.Name).GetFiles().Select(c => new ScorpioServerFile
                    {
                        Name = c.Name,
                        ContentType = c.Extension.GetContentType(),
                        FileType = c.Extension,
                        Folder = folder.Name
                    });
                    if (files != null && files.Any())
                    {
                        folderFileTab.Visibility = Visibility.Visible;
                        folderFileTab.Header = folder.Name;
                        folderFilesListBox.ItemsSource = files;
                        pivot.SelectedIndex = 2;
                    }
                    else
                    {
                        folderFileTab.Visibility = Visibility.Collapsed;
                        folderFileTab.Header = string.Empty;
                        folderFilesListBox.ItemsSource = null;
                    }
                }
                else
                {
                    folderFileTab.Visibility = Visibility.Collapsed;
                    folderFileTab.Header = string.Empty;
                    folderFilesListBox.ItemsSource = null;
                }
            }
            else
            {
                folderFileTab.Visibility = Visibility.Collapsed;
                folderFileTab.Header = string.Empty;
                folderFilesListBox.ItemsSource = null;
            }
        }

        /// <summary>
        /// Tries the store link, then the web page; each call has its own try, so a failure in one
        /// is ignored and does not stop the other.
        /// </summary>
        private void getButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("ms-windows-store://pdp/?ProductId=STORE_PRODUCT_ID");
            }
            catch (Exception)
            {

            }
            try
            {
                System.Diagnostics.Process.Start("https://www.microsoft.com/en-us/store/p/scorpio-player/STORE_PRODUCT_ID");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens the setup help page with the shell's default handler.
        /// </summary>
        private void moreButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://player-docs.example/Docs/Setup-Scorpio-Network-Streaming-for-Windows-Desktop");
        }

        private void aboutButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the product name and version in an information box.
            System.Windows.MessageBox.Show("Scorpio Network Streaming" + Environment.NewLine + "for Scorpio Player" + Environment.NewLine + Environment.NewLine + "@streamdev" + Environment.NewLine + "                                        v2.0", "About", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
