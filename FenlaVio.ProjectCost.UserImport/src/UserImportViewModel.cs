/*
 * Runs a window that connects to a SQL Server with a selectable data-access type, lets the user
 * pick a system database and a company, and imports users from a CSV or XML file. Commands bound
 * to the view call handlers that recheck their own CanExecute first. Connecting loads every
 * company into allCompanies on a worker thread, then derives one Systems entry per system
 * database; choosing a system filters Companies. An import turns XML into a temporary CSV if
 * needed, creates users row by row through the data-access object, and writes failed rows and
 * their errors to temporary files that the user may save. Progress reports flow through
 * UpdateProgress, and a DispatcherTimer refreshes the row counter and hides the progress display
 * after a short countdown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using FenlaVio.ProjectCost.UserImport.Extensions;
using FenlaVio.ProjectCost.UserImport.Utility;

namespace FenlaVio.ProjectCost.UserImport
{
    internal class UserImportViewModel : Observable
    {
        #region Fields

        /// <summary>
        /// The same text is passed to AddError and RemoveError, so the error added for a missing
        /// import file can later be matched and removed.
        /// </summary>
        private const string FileNotFoundError = "File not found";
        private bool isBusyField;
        private bool isProcessingField;
        private string processingHeaderMessageField;
        private string processingRowMessageField;
        /// <summary>
        /// Last row number reported through UpdateProgress; Timer_Tick shows it on each tick and
        /// resets it to 0 when the completion countdown ends.
        /// </summary>
        private int processingRow;
        /// <summary>
        /// While an import runs, Tag is null and each tick only refreshes the row text; after
        /// completion Tag holds an int countdown of remaining ticks.
        /// </summary>
        private DispatcherTimer timer;
        private string sqlServerField;
        private string sqlLoginIdField;
        private string sqlPasswordField;
        private bool isConnectedField;
        private string importPathnameField;
        private ICompany selectedSystemField;
        private ICompany selectedCompanyField;
        /// <summary>
        /// Full result of the last successful GetCompanies call; Systems and Companies are both
        /// filled from it.
        /// </summary>
        private Collection<ICompany> allCompanies;
        /// <summary>
        /// Holds one company per distinct SystemDatabase, standing in for that system in the system
        /// picker.
        /// </summary>
        private ObservableCollection<ICompany> systems;
        private ObservableCollection<ICompany> companies;
        private CreateUserApp selectedCreateUserAppField;
        private string statusMessageField;
        private string statusBarItem1Field;
        private string statusBarItem2Field;
        private string statusBarItem3Field;
        private string statusBarItem4Field;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The commands are created before any property is assigned, because the SqlServer,
        /// SqlLoginId and ImportPathname setters call OnCanExecuteChanged on them and would hit
        /// null commands otherwise.
        /// </summary>
        public UserImportViewModel()
        {
            this.ClearLogCommand = new DelegateCommand(ClearLogCommand_Execute, ClearLogCommand_CanExecute);
            this.ConnectCommand = new DelegateCommand(ConnectCommand_Execute, ConnectCommand_CanExecute);
            this.ExitCommand = new DelegateCommand(ExitCommand_Execute, ExitCommand_CanExecute);
            this.ImportUsersCommand = new DelegateCommand(this.ImportUsersCommand_Execute, this.ImportUsersCommand_CanExecute);
            this.LookupFileCommand = new DelegateCommand(LookupFileCommand_Execute, LookupFileCommand_CanExecute);
            this.ViewLogCommand = new DelegateCommand(ViewLogCommand_Execute, ViewLogCommand_CanExecute);
            this.allCompanies = new Collection<ICompany>();
            this.systems = new ObservableCollection<ICompany>();
            this.companies = new ObservableCollection<ICompany>();
            // set fields from last saved settings
            this.SqlServer = ApplicationSettings.SqlServer;
            this.SqlLoginId = ApplicationSettings.SqlLoginId;
            // Going through the setter validates the saved path, so a file deleted since the last
            // session is flagged as not found on startup.
            this.ImportPathname = ApplicationSettings.ImportPathname;
            this.CreateUserApps = Program.CreateUserApps;
            // A single available app is selected even if the saved name differs; otherwise the
            // saved name must match exactly, and no match leaves the selection null, which
            // disables both Connect and Import.
            if (this.CreateUserApps.Count == 1)
                this.SelectedCreateUserApp = this.CreateUserApps[0];
            else
                this.SelectedCreateUserApp = this.CreateUserApps.FirstOrDefault(a => a.Name.Equals(ApplicationSettings.CreateUserApp));
            // create and initialize the timer
            this.timer = new DispatcherTimer();
            // 200 ms ticks; the completion countdown of 10 set in UpdateProgress therefore lasts
            // about two seconds.
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this.timer.IsEnabled = false;  // timer will be initialized when needed.
            this.timer.Tick += this.Timer_Tick;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised only by ExitCommand_Execute.
        /// </summary>
        public event EventHandler RequestCloseWindow;

        /// <summary>
        /// ClearLogCommand_Execute reads args.Result right after raising this event, so a handler
        /// must set Result before it returns.
        /// </summary>
        public event EventHandler<ShowMessageEventArgs> ShowMessage;

        #endregion Events

        #region Properties

        public ObservableCollection<ICompany> Companies => this.companies;

        public DelegateCommand ClearLogCommand { get; private set; }

        public DelegateCommand ConnectCommand { get; private set; }

        public Collection<CreateUserApp> CreateUserApps { get; private set; }

        public DelegateCommand ExitCommand { get; private set; }

        /// <summary>
        /// Supplied by the view; a null result leaves ImportPathname unchanged.
        /// </summary>
        public Func<string> GetImportPathname { get; set; }

        public string ImportPathname
        {
            get
            {
                return this.importPathnameField;
            }

            set
            {
                // A path is saved to settings only when it is blank or names an existing file. For
                // example, typing a path to a missing file shows the not-found error and keeps the
                // previously saved path.
                if (value != this.ImportPathname)
                {
                    this.importPathnameField = value;
                    OnPropertyChanged("ImportPathname");
                    this.ImportUsersCommand.OnCanExecuteChanged();
                    if (string.IsNullOrWhiteSpace(this.ImportPathname) ||
                        File.Exists(this.ImportPathname))
                    {
                        ApplicationSettings.ImportPathname = this.ImportPathname;
                        RemoveError("ImportPathname", FileNotFoundError);
                    }
                    else
                        AddError("ImportPathname", FileNotFoundError);
                }
            }
        }

        public DelegateCommand ImportUsersCommand { get; set; }

        public bool IsBusy
        {
            get
            {
                return this.isBusyField;
            }

            private set
            {
                if (value != this.IsBusy)
                {
                    this.isBusyField = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Derived from SelectedCompany, whose setter raises the change notification for this
        /// property.
        /// </summary>
        public bool IsCompanySelected => (this.SelectedCompany != null);

        public bool IsConnected
        {
            get
            {
                return this.isConnectedField;
            }

            private set
            {
                if (value != this.IsConnected)
                {
                    this.isConnectedField = value;
                    OnPropertyChanged("IsConnected");
                }
            }
        }

        public bool IsProcessing
        {
            get
            {
                return this.isProcessingField;
            }

            private set
            {
                if (value != this.IsProcessing)
                {
                    this.isProcessingField = value;
                    OnPropertyChanged("IsProcessing");
                }
            }
        }

        public bool IsSystemSelected => (this.SelectedSystem != null);

        public DelegateCommand LookupFileCommand { get; private set; }

        public string ProcessingHeaderMessage
        {
            get
            {
                return this.processingHeaderMessageField;
            }

            private set
            {
                if (value != this.ProcessingHeaderMessage)
                {
                    this.processingHeaderMessageField = value;
                    OnPropertyChanged("ProcessingHeaderMessage");
                }
            }
        }

        public string ProcessingRowMessage
        {
            get
            {
                return this.processingRowMessageField;
            }

            private set
            {
                if (value != this.ProcessingRowMessage)
                {
                    this.processingRowMessageField = value;
                    OnPropertyChanged("ProcessingRowMessage");
                }
            }
        }

        /// <summary>
        /// Called with a prompt text; a blank or null result means the failed rows are not saved.
        /// </summary>
        public Func<string, string> GetSavePathName { get; set; }

        public ICompany SelectedCompany
        {
            get
            {
                return this.selectedCompanyField;
            }

            set
            {
                // Import needs a selected company, so that command is re-evaluated here together
                // with the file lookup command.
                if (value != this.SelectedCompany)
                {
                    this.selectedCompanyField = value;
                    OnPropertyChanged("SelectedCompany");
                    OnPropertyChanged("IsCompanySelected");
                    this.LookupFileCommand.OnCanExecuteChanged();
                    this.ImportUsersCommand.OnCanExecuteChanged();
                }
            }
        }

        public CreateUserApp SelectedCreateUserApp
        {
            get
            {
                return this.selectedCreateUserAppField;
            }

            set
            {
                if (value != this.SelectedCreateUserApp)
                {
                    this.selectedCreateUserAppField = value;
                    OnPropertyChanged("SelectedCreateUserApp");
                    // Only a non-null choice is saved, so clearing the selection keeps the last
                    // saved app name.
                    if (this.SelectedCreateUserApp != null)
                        ApplicationSettings.CreateUserApp = this.SelectedCreateUserApp.Name;
                }
            }
        }

        public ICompany SelectedSystem
        {
            get
            {
                return this.selectedSystemField;
            }

            set
            {
                if (value != this.SelectedSystem)
                {
                    this.selectedSystemField = value;
                    OnPropertyChanged("SelectedSystem");
                    OnPropertyChanged("IsSystemSelected");
                    // Companies is emptied first, so a null system leaves an empty list. With
                    // companies C1 and C2 on system A and C3 on system B, selecting the A entry
                    // lists C1 and C2. SelectedCompany is not reset here.
                    this.companies.Clear();
                    if (this.SelectedSystem != null)
                      foreach (var company in this.allCompanies.Where(c => c.SystemDatabase == this.SelectedSystem.SystemDatabase))
                        this.companies.Add(company);
                    OnPropertyChanged("Companies");
                }
            }
        }

        public string SqlLoginId
        {
            get
            {
                return this.sqlLoginIdField;
            }

            set
            {
                // All three of server, login and password must be non-blank for Connect to be
                // enabled, so each setter re-evaluates that command.
                if (value != this.SqlLoginId)
                {
                    this.sqlLoginIdField = value;
                    OnPropertyChanged("SqlLoginId");
                    this.ConnectCommand.OnCanExecuteChanged();
                }
            }
        }

        public string SqlPassword
        {
            get
            {
                return this.sqlPasswordField;
            }

            set
            {
                if (value != this.SqlPassword)
                {
                    this.sqlPasswordField = value;
                    OnPropertyChanged("SqlPassword");
                    this.ConnectCommand.OnCanExecuteChanged();
                }
            }
        }

        public string SqlServer
        {
            get
            {
                return this.sqlServerField;
            }

            set
            {
                if (value != this.SqlServer)
                {
                    this.sqlServerField = value;
                    OnPropertyChanged("SqlServer");
                    this.ConnectCommand.OnCanExecuteChanged();
                }
            }
        }

        public string StatusBarItem1
        {
            get
            {
                return this.statusBarItem1Field;
            }

            private set
            {
                if (value != this.StatusBarItem1)
                {
                    this.statusBarItem1Field = value;
                    OnPropertyChanged("StatusBarItem1");
                }
            }
        }

        public string StatusBarItem2
        {
            get
            {
                return this.statusBarItem2Field;
            }

            private set
            {
                if (value != this.StatusBarItem2)
                {
                    this.statusBarItem2Field = value;
                    OnPropertyChanged("StatusBarItem2");
                }
            }
        }

        public string StatusBarItem3
        {
            get
            {
                return this.statusBarItem3Field;
            }

            private set
            {
                if (value != this.StatusBarItem3)
                {
                    this.statusBarItem3Field = value;
                    OnPropertyChanged("StatusBarItem3");
                }
            }
        }

        public string StatusBarItem4
        {
            get
            {
                return this.statusBarItem4Field;
            }

            private set
            {
                if (value != this.StatusBarItem4)
                {
                    this.statusBarItem4Field = value;
                    OnPropertyChanged("StatusBarItem4");
                }
            }
        }
        public string StatusMessage
        {
            get
            {
                return this.statusMessageField;
            }

            private set
            {
                if (value != this.StatusMessage)
                {
                    this.statusMessageField = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        public ObservableCollection<ICompany> Systems => this.systems;

        /// <summary>
        /// Fixed window title text.
        /// </summary>
        public string Title => "Project Cost - User Import 2.1.0  [2022-03-18]";

        public DelegateCommand ViewLogCommand { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clearing the log is offered only while the log file exists.
        /// </summary>
        private bool ClearLogCommand_CanExecute()
        {
            return File.Exists(Program.LogFile);
        }

        private void ClearLogCommand_Execute()
        {
            // The handler rechecks CanExecute in case it is invoked directly. The dialog defaults
            // to Cancel, and only an OK result deletes the log.
            if (this.ClearLogCommand.CanExecute())
            {
                var args = new ShowMessageEventArgs("Are you sure you want to clear the log?", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                OnShowMessage(args);
                if (args.Result == MessageBoxResult.OK)
                    Log.Delete();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and returns null on success or a message to show. A new
        /// instance of the selected app's DataAccessType is created and disposed for this check
        /// only. The first connect uses "master" with no system database, so that GetCompanies can
        /// list the databases. A successful login replaces allCompanies and saves the server and
        /// login id, but not the password.
        /// </summary>
        private async Task<string> ConnectAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (var dataAccess = (IDataAccess)Activator.CreateInstance(SelectedCreateUserApp.DataAccessType))
                    {
                        // first login without specifying the database to get a list of all databases
                        if (dataAccess.Connect(SqlServer, SqlLoginId, SqlPassword, null, "master"))
                        {
                            var companies = dataAccess.GetCompanies();
                            // A null company list is reported the same way as a rejected login.
                            if (companies != null)
                            {
                                this.allCompanies = companies;
                                IsConnected = true;
                                // save the settings for use next session
                                ApplicationSettings.SqlServer = SqlServer;
                                ApplicationSettings.SqlLoginId = SqlLoginId;
                            }
                            else
                            {
                                IsConnected = false;
                                return "Login failed";
                            }
                        }
                        else
                        {
                            IsConnected = false;
                            return "Login failed";
                        }
                    }
                }
                catch (SqlException e)
                {
                    return e.Message;
                }
                // Reached only after companies were loaded.
                return null;
            });
        }

        private bool ConnectCommand_CanExecute()
        {
            return (SelectedCreateUserApp != null &&
                !string.IsNullOrWhiteSpace(SqlServer) &&
                !string.IsNullOrWhiteSpace(SqlLoginId) &&
                !string.IsNullOrWhiteSpace(SqlPassword));
        }

        /// <summary>
        /// Works as a toggle: when already connected it disconnects and clears the selections, and
        /// otherwise it connects. All three lists are cleared in both cases, so the list contents
        /// always come from the latest connection.
        /// </summary>
        private async void ConnectCommand_Execute()
        {
            if (this.ConnectCommand.CanExecute())
            {
                this.allCompanies.Clear();
                this.companies.Clear();
                this.systems.Clear();

                if (IsConnected)
                {
                    IsConnected = false;
                    SelectedSystem = null;
                    SelectedCompany = null;
                }
                else
                {
                    // IsBusy is set around the await so the view can reflect the background
                    // connect.
                    IsBusy = true;
                    string message = await ConnectAsync();
                    IsBusy = false;
                    if (message != null)
                        OnShowMessage(new ShowMessageEventArgs(message, "Connect"));
                    // After a failed connect, allCompanies is the cleared collection, so no
                    // systems are added. Example: C1 and C2 on system A and C3 on system B give
                    // Systems = C1, C3; the first company seen represents its system.
                    foreach (var company in this.allCompanies)
                      // add system database only once (no per company list!)
                      if (this.systems.FirstOrDefault(c => c.SystemDatabase == company.SystemDatabase) == null)
                        this.systems.Add(company);
                }
            }
        }

        /// <summary>
        /// Loads the whole XML document, writes a header row of the import type's property names,
        /// then writes one row per Users/User element with one field per property. A field takes
        /// the child element's text, or empty when the child is missing. For example, with
        /// properties Name and Email, an element that has only a Name child gives the row "x,".
        /// Returns false after logging and showing an XmlException; other exceptions reach the
        /// caller.
        /// </summary>
        private async Task<bool> CopyXmlToCsvAsync(string xmlPathName, string csvPathName, IProgress<int> progress)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var document = XDocument.Load(xmlPathName);
                    using (var outStream = File.OpenWrite(csvPathName))
                    using (TextWriter tw = new StreamWriter(outStream))
                    using (var csv = new CsvHelper.CsvWriter(tw))
                    {
                        int elementIndex = 0;
                        csv.Configuration.HasHeaderRecord = true;
                        var helper = new PropertyHelper(SelectedCreateUserApp.ImportUserType);
                        // generate the header attributes
                        foreach (var attribute in helper.Properties)
                            csv.WriteField(attribute);
                        csv.NextRecord();

                        // generate the data rows
                        foreach (var element in document.XPathSelectElements("Users/User"))
                        {
                            // The index is reported before it is incremented, so the first element
                            // reports 0.
                            progress?.Report(elementIndex++);
                            foreach (var attribute in helper.Properties)
                                csv.WriteField(element.GetChildTextValue(attribute, false) ?? string.Empty);
                            csv.NextRecord();
                        }
                    }
                }
                catch (XmlException e)
                {
                    Log.Write(e.ToString());
                    OnShowMessage(new ShowMessageEventArgs(e.Message, "XML Error"));
                    return false;
                }
                return true;
            });
        }

        private bool ExitCommand_CanExecute()
        {
            return true;
        }

        private void ExitCommand_Execute()
        {
            RequestCloseWindow?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets the status bar, creates two temporary files, runs the row loop on a worker
        /// thread, then finishes the progress display. Only after that does it show the collected
        /// errors and offer to save the failed rows. The counters and statusMessage are locals
        /// captured by the worker lambda and read after it completes.
        /// </summary>
        private async Task ImportUsersAsync(string csvPathname, IProgress<int> progress)
        {
            StatusMessage = string.Empty;
            StatusBarItem1 = string.Empty;
            StatusBarItem2 = string.Empty;
            StatusBarItem3 = string.Empty;
            StatusBarItem4 = "Running";
            // One file collects failed rows as CSV and the other their error log; both are deleted
            // in the finally block whether or not they are saved.
            string tempCsvPathName = Path.GetTempFileName();
            string tempLogPathName = Path.GetTempFileName();
            string statusMessage = string.Empty;
            int successfullyCreated = 0;
            int importFailures = 0;
            int validateFailures = 0;

            // Returns true when at least one row failed. Every exception is caught inside, so the
            // awaited task completes normally and statusMessage carries the error text.
            Func<bool> importUsers = () =>
            {
                bool saveErrors = false; // set to true when/if any failures should be saved
                try
                {
                    var readErrors = new ImportErrors();
                    var saveRowErrors = new ImportErrors();
                    // Only comma and tab are tried; a null or '\0' result means no delimiter was
                    // found, and the error branch below runs.
                    char? delimiter = DelimitedFile.DetectDelimiter(csvPathname, 1, new char[] { ',', '\t' });
                    if (delimiter != null && delimiter != 0)
                    {
                        var helper = new PropertyHelper(SelectedCreateUserApp.ImportUserType);
                        using (var textReader = File.OpenText(csvPathname))
                        using (var csvReader = new CsvReader(textReader))
                        using (var outStream = File.OpenWrite(tempCsvPathName))
                        using (var textWriter = new StreamWriter(outStream))
                        using (var csvWriter = new CsvWriter2(textWriter))
                        using (var logStream = File.OpenWrite(tempLogPathName))
                        using (TextWriter logWriter = new StreamWriter(logStream))
                        using (var dataAccess = (IDataAccess)Activator.CreateInstance(SelectedCreateUserApp.DataAccessType))
                        {
                            // Connects to the selected company's own system and company databases.
                            // A failure throws into the general catch below, so no row is read.
                            if (!dataAccess.Connect(SqlServer, SqlLoginId, SqlPassword, SelectedCompany.SystemDatabase, SelectedCompany.CompanyDatabase))
                                throw new Exception("IDataAccess.Connect() failed");
                            csvReader.Configuration.Delimiter = delimiter.ToString();
                            csvReader.Configuration.DetectColumnCountChanges = false;
                            csvReader.Configuration.HasHeaderRecord = true;
                            // Header names are trimmed and lower-cased before matching, so a file
                            // header of " Email " matches "email". With MissingFieldFound null, a
                            // missing column does not throw; column-count mismatches are instead
                            // checked per row below.
                            csvReader.Configuration.PrepareHeaderForMatch = header => header.Trim().ToLowerInvariant();
                            csvReader.Configuration.TrimOptions = TrimOptions.Trim;
                            csvReader.Configuration.MissingFieldFound = null;
                            csvWriter.Configuration.HasHeaderRecord = true;

                            // The first Read followed by ReadHeader consumes the header line, so
                            // the loop below starts at the first data row.
                            csvReader.Read();
                            csvReader.ReadHeader();
                            while (csvReader.Read())
                            {
                                // Reports CsvHelper's current row number, which UpdateProgress
                                // stores for the timer to display.
                                progress?.Report(csvReader.Context.Row);

                                // The output header is copied from the input header once, so the
                                // failed-rows file has the same columns as the source.
                                if (!csvWriter.HeaderWritten)
                                    csvWriter.WriteHeaderFields(csvReader.Context.HeaderRecord);

                                bool saveRow = false;

                                // create the entity to import
                                var import = (IImportUser)helper.CreateNew();

                                // ensure that there is no data loss
                                if (csvReader.Context.Record.Length != csvReader.Context.HeaderRecord.Length)
                                {
                                    saveRow = true;
                                    importFailures++;
                                    readErrors.Add(ErrorSource.ImportRow, csvReader.Context.Row, "n/a", "n/a", $"Row has invalid number of columns: Expected {csvReader.Context.HeaderRecord.Length}, Actual {csvReader.Context.Record.Length}");
                                }
                                else
                                {
                                    // Each property of the import type is read by column name.
                                    // Each field that fails conversion counts separately, so a row
                                    // with two bad fields adds 2 to importFailures.
                                    foreach (var attribute in helper.Properties)
                                    {
                                        var value = csvReader.GetField(attribute);
                                        if (!helper.SetProperty(attribute, value))
                                        {
                                            saveRow = true;
                                            importFailures++;
                                            readErrors.Add(ErrorSource.ImportRow, csvReader.Context.Row, attribute, value, $"Conversion to {helper[attribute].PropertyType.Name} datatype failed");
                                        }
                                    }
                                }

                                // create the new user if the data is okay
                                if (!saveRow)
                                {
                                    // Only rows with no read errors reach CreateUser. A failed
                                    // response counts once in validateFailures and records either
                                    // each validation error or, when there are none, the response
                                    // message.
                                    var response = dataAccess.CreateUser(import);
                                    if (response.Success)
                                        successfullyCreated++;
                                    else
                                    {
                                        saveRow = true;
                                        validateFailures++;
                                        if (response.ValidationErrors?.Count() > 0)
                                        {
                                            foreach (var error in response.ValidationErrors)
                                                readErrors.Add(ErrorSource.CreateUser, csvReader.Context.Row, error.PropertyName, error.PropertyValue, error.ErrorMessage);
                                        }
                                        else
                                            readErrors.Add(ErrorSource.CreateUser, csvReader.Context.Row, "n/a", "n/a", response.Message);
                                    }
                                }

                                // log and save any errors are found
                                if (saveRow)
                                {
                                    // The failed row goes to the temporary CSV. Its errors are
                                    // copied with csvWriter.Row as the row number so the saved log
                                    // points into the saved file, while readErrors keeps the input
                                    // row numbers for the status message.
                                    saveErrors = true;
                                    csvWriter.WriteFields(csvReader.Context.Record);
                                    foreach (var error in readErrors.Where(e => e.RowNumber == csvReader.Context.Row))
                                        saveRowErrors.Add(error.ErrorSource, csvWriter.Row, error.PropertyName, error.PropertyValue, error.ErrorMessage);
                                }

                                // The counters are published after every row, so the status bar
                                // shows running totals.
                                StatusBarItem1 = $"Users Created: {successfullyCreated}";
                                StatusBarItem2 = $"Import Errors: {importFailures}";
                                StatusBarItem3 = $"Create Errors: {validateFailures}";
                            }

                            // The log file receives the errors keyed by output row, and the status
                            // message receives all errors keyed by input row.
                            logWriter.Write(saveRowErrors.ToString());
                            statusMessage = readErrors.ToString();
                        }
                    }
                    else
                    {
                        Log.Write("Unable to determine delimiter");
                        statusMessage = "Unable to determine delimeter";
                        OnShowMessage(new ShowMessageEventArgs("Unable to determine delimiter", "Error"));
                    }
                }
                catch (TypeConverterException e)
                {
                    Log.Write(StringExtensions.JoinIgnoreEmtpy(Environment.NewLine, e.ToString(), e.Data["CsvHelper"]?.ToString()));
                    statusMessage = StringExtensions.JoinIgnoreEmtpy(Environment.NewLine, e.Message, e.Data["CsvHelper"]?.ToString());
                    OnShowMessage(new ShowMessageEventArgs(StringExtensions.JoinIgnoreEmtpy(Environment.NewLine, e.Message, e.Data["CsvHelper"]?.ToString()), "CSV Parse Error"));
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    statusMessage = e.Message;
                    OnShowMessage(new ShowMessageEventArgs(e.Message, "Error"));
                }
                return saveErrors;
            };

            // update the progress bar
            UpdateProgress(true, 0, false);
            bool saveErrors = await Task.Run(importUsers);
            // inProcess false arms the completion countdown, unless one is already armed; the
            // timer is still running, so it is not restarted.
            UpdateProgress(false, processingRow, false);
            StatusBarItem4 = "Completed";
            // Polls for up to 200 × 20 ms = 4 seconds until the timer stops, then waits a further
            // 150 ms, so the completion display ends before the status message and save prompt
            // appear.
            await Task.Run(() =>
            {
                var seconds = 200; // 200 x 20 milliseconds = 4 seconds
                while (this.timer.IsEnabled && seconds-- > 0)
                    Thread.Sleep(20);
                Thread.Sleep(150);
            });
            StatusMessage = statusMessage;

            try
            {
                if (saveErrors) // save any error rows to a file
                {
                    var pathNameToCopy = GetSavePathName("Save failed rows to a new CSV file?");
                    if (!string.IsNullOrWhiteSpace(pathNameToCopy))
                    {
                        // The log path adds ".log" after the existing extension: "failed.csv"
                        // gives "failed.csv.log".
                        var logPathName = Path.ChangeExtension(pathNameToCopy, Path.GetExtension(pathNameToCopy) + ".log");
                        using (var sourceStream = File.OpenRead(tempCsvPathName))
                        using (var outStream = File.Open(pathNameToCopy, FileMode.Create, FileAccess.Write, FileShare.Write))
                        using (var logSourceStream = File.OpenRead(tempLogPathName))
                        using (var logOutStream = File.Open(logPathName, FileMode.Create, FileAccess.Write, FileShare.Write))
                        {
                            sourceStream.CopyTo(outStream);
                            logSourceStream.CopyTo(logOutStream);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if saving throws, and any exception then still propagates to
                // ImportUsersCommand_Execute.
                if (File.Exists(tempCsvPathName))
                    File.Delete(tempCsvPathName);
                if (File.Exists(tempLogPathName))
                    File.Delete(tempLogPathName);
            }
        }

        /// <summary>
        /// File existence is checked each time this is evaluated, so a file removed after selection
        /// disables Import.
        /// </summary>
        private bool ImportUsersCommand_CanExecute()
        {
            return (SelectedCreateUserApp != null) &&
                File.Exists(this.ImportPathname) &&
                this.IsCompanySelected;
        }

        private async void ImportUsersCommand_Execute()
        {
            // The two callbacks differ only in the isXml flag, which picks the "Processing XML"
            // header. Progress<int> is created on the calling thread and posts its callbacks to
            // that thread's synchronization context.
            Action<int> resetUpdateProgress = rowNumber =>
            {
                UpdateProgress(true, rowNumber, true);
            };
            Action<int> updateProgress = rowNumber =>
            {
                UpdateProgress(true, rowNumber, false);
            };

            if (this.ImportUsersCommand.CanExecute())
            {
                string pathNameToUse = this.ImportPathname;
                string tempCsvFile = null;
                try
                {
                    // XML is detected by file extension alone, whatever the content.
                    if (Path.GetExtension(this.ImportPathname).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        tempCsvFile = Path.GetTempFileName();
                        // On a failed conversion the method returns before importing; the finally
                        // block still deletes the temporary file.
                        if (await CopyXmlToCsvAsync(pathNameToUse, tempCsvFile, new Progress<int>(resetUpdateProgress)))
                            pathNameToUse = tempCsvFile;
                        else
                            return; // CopyXmlToCsvAsync failed
                    }

                    await ImportUsersAsync(pathNameToUse, new Progress<int>(updateProgress));
                }
                catch (Exception e)
                {
                    Log.Write(e.ToString());
                    OnShowMessage(new ShowMessageEventArgs(e.Message, "Error"));
                }
                finally
                {
                    // For a CSV file tempCsvFile stays null, and File.Exists(null) returns false,
                    // so nothing is deleted.
                    if (File.Exists(tempCsvFile))
                        File.Delete(tempCsvFile);
                }
            }
        }

        private void OnShowMessage(ShowMessageEventArgs args)
        {
            this.ShowMessage?.Invoke(this, args);
        }

        /// <summary>
        /// With Tag null, each tick only shows the current row. With an int Tag, each tick shows
        /// "Processing Complete" and the final row and counts down. A countdown of 10 takes 11
        /// ticks, about 2.2 seconds, before the timer stops, the processing display is hidden and
        /// the row is reset to 0.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            var count = timer.Tag as int?;

            if (count != null)
            {
                this.ProcessingHeaderMessage = "Processing Complete";
                this.ProcessingRowMessage = processingRow.ToString();
                if (count > 0)
                    timer.Tag = count - 1;
                else
                {
                    this.timer.IsEnabled = false;
                    timer.Tag = null;
                    this.IsProcessing = false;
                    this.processingRow = 0;
                    this.ProcessingRowMessage = string.Empty;
                }
            }
            else
                this.ProcessingRowMessage = processingRow.ToString();
        }

        /// <summary>
        /// inProcess true records the row and header for the next tick; inProcess false arms the
        /// completion countdown once. Whenever the timer is stopped and rowNumber is not negative,
        /// the timer is restarted with a cleared countdown and the processing display is shown. For
        /// example, a progress report of 57 sets processingRow to 57, and the next tick displays
        /// "57".
        /// </summary>
        private void UpdateProgress(bool inProcess, int rowNumber, bool isXml)
        {
            if (inProcess) // when inProcess is true the progressbar has started
            {
                this.ProcessingHeaderMessage = isXml ? "Processing XML" : "Processing Row";
                this.processingRow = rowNumber;
            }
            else if (timer.Tag == null)
                timer.Tag = 10; // 10 * 0.2 = 2 seconds

            if (rowNumber >= 0 && !this.timer.IsEnabled)
            {
                this.timer.Tag = null;
                this.timer.IsEnabled = true;
                this.IsProcessing = true;
                this.ProcessingRowMessage = rowNumber.ToString();
            }
        }

        private bool LookupFileCommand_CanExecute()
        {
            return true;
        }

        private void LookupFileCommand_Execute()
        {
            if (this.LookupFileCommand.CanExecute())
            {
                // A null result, such as a cancelled file dialog or no delegate set, leaves the
                // current path unchanged.
                var pathname = this.GetImportPathname?.Invoke();
                if (pathname != null)
                    this.ImportPathname = pathname;
            }
        }

        /// <summary>
        /// Viewing the log is offered only while the log file exists.
        /// </summary>
        private bool ViewLogCommand_CanExecute()
        {
            return File.Exists(Program.LogFile);
        }

        private void ViewLogCommand_Execute()
        {
            if (this.ViewLogCommand.CanExecute())
            {
                // The log file path is passed straight to Process.Start.
                Process.Start(Program.LogFile);
            }
        }

        #endregion Methods
    }
}
