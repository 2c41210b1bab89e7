/*
 * A WPF view model that connects to SQL Server through a data-access type chosen at runtime, and
 * lets the user pick a system and a company. It then imports users from a CSV or XML file and can
 * save the rows that failed, with their errors, to a new CSV and log file. Connect fills one flat
 * company list, from which the Systems and Companies lists are derived. Import turns XML into a
 * temporary CSV first, then reads every row on a background task and calls CreateUser for each
 * valid one. A DispatcherTimer paces the on-screen row counter and keeps the "complete" state
 * visible for a moment. Dialogs and file pickers are reached only through the ShowMessage and
 * RequestCloseWindow events and the GetImportPathname and GetSavePathName delegates.
 */
namespace IxsaRen.UserImport
{
    using CsvHelper;
    using CsvHelper.Configuration;
    using CsvHelper.TypeConversion;
    using IxsaRen.UserImport.Extensions;
    using IxsaRen.UserImport.Utility;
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

    internal class UserImportViewModel : Observable
    {
        /// <summary>
        /// Error text recorded against ImportPathname while the path is neither blank nor an
        /// existing file; the same string is used to add the error and to remove it.
        /// </summary>
        private const string FileNotFoundError = "File not found";

        private bool isBusyField;
        private bool isProcessingField;
        private string processingHeaderMessageField;
        private string processingRowMessageField;
        /// <summary>
        /// Latest row number reported by the import, kept in a plain field; the timer copies it to
        /// ProcessingRowMessage on each tick, so the counter shown refreshes at most every 200 ms
        /// rather than on every row.
        /// </summary>
        private int processingRow;

        /// <summary>
        /// Its Tag is null while a run is in progress and holds an int countdown once the run has
        /// finished (see UpdateProgress and Timer_Tick).
        /// </summary>
        private DispatcherTimer timer;

        #region Login Properties
        private string sqlServerField;
        private string sqlLoginIdField;
        private string sqlPasswordField;
        private bool isConnectedField;
        #endregion

        #region Import Properties
        private string importPathnameField;
        #endregion

        private ICompany selectedSystemField;
        private ICompany selectedCompanyField;
        /// <summary>
        /// Every company returned by the last successful connect; Systems and Companies are both
        /// filled from this list and never queried directly.
        /// </summary>
        private Collection<ICompany> allCompanies;
        private ObservableCollection<ICompany> systems;
        private ObservableCollection<ICompany> companies;

        private CreateUserApp selectedCreateUserAppField;

        private string statusMessageField;
        private string statusBarItem1Field;
        private string statusBarItem2Field;
        private string statusBarItem3Field;
        private string statusBarItem4Field;

        /// <summary>
        /// Restores the server, login and import path from ApplicationSettings and picks the
        /// create-user app. The password is never restored, so ConnectCommand stays disabled until
        /// the user types it.
        /// </summary>
        public UserImportViewModel()
        {
            this.ClearLogCommand = new DelegateCommand(this.ClearLogCommand_Execute, this.ClearLogCommand_CanExecute);
            this.ConnectCommand = new DelegateCommand(this.ConnectCommand_Execute, this.ConnectCommand_CanExecute);
            this.ExitCommand = new DelegateCommand(this.ExitCommand_Execute, this.ExitCommand_CanExecute);
            this.ImportUsersCommand = new DelegateCommand(this.ImportUsersCommand_Execute, this.ImportUsersCommand_CanExecute);
            this.LookupFileCommand = new DelegateCommand(this.LookupFileCommand_Execute, this.LookupFileCommand_CanExecute);
            this.ViewLogCommand = new DelegateCommand(this.ViewLogCommand_Execute, this.ViewLogCommand_CanExecute);

            this.allCompanies = new Collection<ICompany>();
            this.systems = new ObservableCollection<ICompany>();
            this.companies = new ObservableCollection<ICompany>();

            this.SqlServer = ApplicationSettings.SqlServer;
            this.SqlLoginId = ApplicationSettings.SqlLoginId;
            this.ImportPathname = ApplicationSettings.ImportPathname;

            this.CreateUserApps = Program.CreateUserApps;

            // A single available app is selected outright; otherwise the app whose Name matches
            // the saved setting is chosen, and the result is null if none matches.
            if (this.CreateUserApps.Count == 1)
                this.SelectedCreateUserApp = this.CreateUserApps[0];
            else
                this.SelectedCreateUserApp = this.CreateUserApps.FirstOrDefault(a => a.Name.Equals(ApplicationSettings.CreateUserApp));

            //Timer to display progress just a bit longer before completing.
            this.timer = new DispatcherTimer();
            // 200 ms per tick; a finished run counts down 10 ticks after the first "complete"
            // tick, which keeps the final count on screen for roughly 2.2 seconds.
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this.timer.IsEnabled = false;
            this.timer.Tick += this.Timer_Tick;
        }

        #region Event Props
        public event EventHandler RequestCloseWindow;
        public event EventHandler<ShowMessageEventArgs> ShowMessage;
        #endregion

        public ObservableCollection<ICompany> Companies
        {
            get { return this.companies; }
        }

        public DelegateCommand ClearLogCommand
        {
            get;
            private set;
        }

        public DelegateCommand ConnectCommand
        {
            get;
            private set;
        }

        public Collection<CreateUserApp> CreateUserApps
        {
            get;
            private set;
        }

        public DelegateCommand ExitCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Supplied by the view to ask the user for an import file; a null result means the choice
        /// was cancelled and the path is left unchanged.
        /// </summary>
        public Func<string> GetImportPathname { get; set; }

        public string ImportPathname
        {
            get { return this.importPathnameField; }
            set
            {
                if (value != this.ImportPathname)
                {
                    this.importPathnameField = value;
                    this.OnPropertyChanged("ImportPathname");
                    this.ImportUsersCommand.OnCanExecuteChanged();
                    // A blank path or an existing file is saved to ApplicationSettings and clears
                    // the error. Any other value stays in the property, is not saved, and is
                    // flagged with FileNotFoundError.
                    if (string.IsNullOrWhiteSpace(this.ImportPathname) || File.Exists(this.ImportPathname))
                    {
                        ApplicationSettings.ImportPathname = this.ImportPathname;
                        this.RemoveError("ImportPathname", UserImportViewModel.FileNotFoundError);
                    }
                    else
                        this.AddError("ImportPathname", UserImportViewModel.FileNotFoundError);
                }
            }
        }

        public DelegateCommand ImportUsersCommand
        {
            get;
            set;
        }

        public bool IsBusy
        {
            get { return this.isBusyField; }
            private set
            {
                if (value != this.IsBusy)
                {
                    this.isBusyField = value;
                    this.OnPropertyChanged("IsBusy");
                }
            }
        }

        public bool IsCompanySelected
        {
            get { return this.SelectedCompany != null; }
        }

        public bool IsConnected
        {
            get { return this.isConnectedField; }
            private set
            {
                if (value != this.IsConnected)
                {
                    this.isConnectedField = value;
                    this.OnPropertyChanged("IsConnected");
                }
            }
        }

        public bool IsProcessing
        {
            get { return this.isProcessingField; }
            private set
            {
                if (value != this.IsProcessing)
                {
                    this.isProcessingField = value;
                    this.OnPropertyChanged("IsProcessing");
                }
            }
        }

        public bool IsSystemSelected
        {
            get { return this.SelectedSystem != null; }
        }

        public DelegateCommand LookupFileCommand
        {
            get;
            private set;
        }

        public string ProcessingHeaderMessage
        {
            get { return this.processingHeaderMessageField; }
            private set
            {
                if (value != this.ProcessingHeaderMessage)
                {
                    this.processingHeaderMessageField = value;
                    this.OnPropertyChanged("ProcessingHeaderMessage");
                }
            }
        }

        public string ProcessingRowMessage
        {
            get { return this.processingRowMessageField; }
            private set
            {
                if (value != this.ProcessingRowMessage)
                {

                    this.processingRowMessageField = value;
                    this.OnPropertyChanged("ProcessingRowMessage");
                }
            }
        }

        /// <summary>
        /// Supplied by the view; it takes a prompt text and returns the chosen save path, or null
        /// or blank when the user declines.
        /// </summary>
        public Func<string, string> GetSavePathName { get; set; }

        public ICompany SelectedCompany
        {
            get { return this.selectedCompanyField; }
            set
            {
                if (value != this.SelectedCompany)
                {
                    this.selectedCompanyField = value;
                    this.OnPropertyChanged("SelectedCompany");
                    this.OnPropertyChanged("IsCompanySelected");
                    this.LookupFileCommand.OnCanExecuteChanged();
                    this.ImportUsersCommand.OnCanExecuteChanged();
                }
            }
        }

        public CreateUserApp SelectedCreateUserApp
        {
            get { return this.selectedCreateUserAppField; }
            set
            {
                if (value != this.SelectedCreateUserApp)
                {
                    this.selectedCreateUserAppField = value;
                    this.OnPropertyChanged("SelectedCreateUserApp");
                    if (this.SelectedCreateUserApp != null)
                        ApplicationSettings.CreateUserApp = this.SelectedCreateUserApp.Name;
                }
            }
        }

        /// <summary>
        /// Changing the system rebuilds Companies from allCompanies, keeping only entries with the
        /// same SystemDatabase. SelectedCompany is not reset here.
        /// </summary>
        public ICompany SelectedSystem
        {
            get { return this.selectedSystemField; }
            set
            {
                if (value != this.SelectedSystem)
                {
                    this.selectedSystemField = value;
                    this.OnPropertyChanged("SelectedSystem");
                    this.OnPropertyChanged("IsSystemSelected");
                    this.companies.Clear();
                    if (this.SelectedSystem != null)
                    {
                        foreach (ICompany c in this.allCompanies.Where(c => c.SystemDatabase == this.SelectedSystem.SystemDatabase))
                            this.companies.Add(c);
                    }
                    this.OnPropertyChanged("Companies");
                }
            }
        }

        public string SqlLoginId
        {
            get { return this.sqlLoginIdField; }
            set
            {
                if (value != this.SqlLoginId)
                {
                    this.sqlLoginIdField = value;
                    this.OnPropertyChanged("SqlLoginId");
                    this.ConnectCommand.OnCanExecuteChanged();
                }
            }
        }

        public string SqlPassword
        {
            get { return this.sqlPasswordField; }
            set
            {
                if (value != this.SqlPassword)
                {
                    this.sqlPasswordField = value;
                    this.OnPropertyChanged("SqlPassword");
                    this.ConnectCommand.OnCanExecuteChanged();
                }
            }
        }

        public string SqlServer
        {
            get { return this.sqlServerField; }
            set
            {
                if (value != this.SqlServer)
                {
                    this.sqlServerField = value;
                    this.OnPropertyChanged("SqlServer");
                    this.ConnectCommand.OnCanExecuteChanged();
                }
            }
        }

        public string StatusBarItem1
        {
            get { return this.statusBarItem1Field; }
            private set
            {
                if (value != this.StatusBarItem1)
                {
                    this.statusBarItem1Field = value;
                    this.OnPropertyChanged("StatusBarItem1");
                }
            }
        }

        public string StatusBarItem2
        {
            get { return this.statusBarItem2Field; }
            private set
            {
                if (value != this.StatusBarItem2)
                {
                    this.statusBarItem2Field = value;
                    this.OnPropertyChanged("StatusBarItem2");
                }
            }
        }

        public string StatusBarItem3
        {
            get { return this.statusBarItem3Field; }
            private set
            {
                if (value != this.StatusBarItem3)
                {
                    this.statusBarItem3Field = value;
                    this.OnPropertyChanged("StatusBarItem3");
                }
            }
        }

        public string StatusBarItem4
        {
            get { return this.statusBarItem4Field; }
            private set
            {
                if (value != this.StatusBarItem4)
                {
                    this.statusBarItem4Field = value;
                    this.OnPropertyChanged("StatusBarItem4");
                }
            }
        }

        public string StatusMessage
        {
            get { return this.statusMessageField; }
            private set
            {
                if (value != this.StatusMessage)
                {
                    this.statusMessageField = value;
                    this.OnPropertyChanged("StatusMessage");
                }
            }
        }

        public ObservableCollection<ICompany> Systems
        {
            get { return this.systems; }
        }

        public string Title
        {
            get { return string.Format("IxsaRen - User Import {0}  [{1}]", "2.0.0", "2016-10-06"); }
        }

        public DelegateCommand ViewLogCommand
        {
            get;
            private set;
        }

        private bool ClearLogCommand_CanExecute()
        {
            return File.Exists(Program.LogFile);
        }

        private void ClearLogCommand_Execute()
        {
            if (this.ClearLogCommand.CanExecute())
            {
                var args = new ShowMessageEventArgs("Are you sure you want to clear the log?", "Confirm", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                this.OnShowMessage(args);
                if (args.Result == MessageBoxResult.OK)
                    Log.Delete();
            }
        }

        /// <summary>
        /// Runs the connection on a thread-pool thread. It returns null on success, "Login failed"
        /// when Connect fails or GetCompanies returns null, or the SqlException message. A
        /// SqlException leaves IsConnected unchanged.
        /// </summary>
        private async Task<string> ConnectAsync()
        {
            return await Task.Run(() =>
             {
                 try
                 {
                     using (var dataAccess = Activator.CreateInstance(this.SelectedCreateUserApp.DataAccessType) as IDataAccess)
                     {
                         // The first connect passes null as the fourth argument and targets the
                         // "master" database; only the company list is needed at this stage, while
                         // ImportUsersAsync reconnects with the chosen company's databases.
                         if (dataAccess.Connect(this.SqlServer, this.SqlLoginId, this.SqlPassword, null, "master"))
                         {
                             var companies = dataAccess.GetCompanies();
                             if (companies != null)
                             {
                                 this.allCompanies = companies;
                                 this.IsConnected = true;
                                 // Server and login are stored only after a connect that returned
                                 // companies, so a failed attempt does not overwrite the saved
                                 // values.
                                 ApplicationSettings.SqlServer = this.SqlServer;
                                 ApplicationSettings.SqlLoginId = this.SqlLoginId;
                             }
                             else
                             {
                                 this.IsConnected = false;
                                 return "Login failed";
                             }
                         }
                         else
                         {
                             this.IsConnected = false;
                             return "Login failed";
                         }
                     }
                 }
                 catch (SqlException ex)
                 {
                     return ex.Message;
                 }
                 return null;
             });
        }

        private bool ConnectCommand_CanExecute()
        {
            return this.SelectedCreateUserApp != null &&
                   !string.IsNullOrWhiteSpace(this.SqlServer) &&
                   !string.IsNullOrWhiteSpace(this.SqlLoginId) &&
                   !string.IsNullOrWhiteSpace(this.SqlPassword);
        }

        /// <summary>
        /// Toggles the connection: when already connected it only disconnects and clears the
        /// selections; otherwise it connects and rebuilds Systems. All three company lists are
        /// cleared first in both cases.
        /// </summary>
        private async void ConnectCommand_Execute()
        {
            if (this.ConnectCommand.CanExecute())
            {
                this.allCompanies.Clear();
                this.companies.Clear();
                this.systems.Clear();
                if (this.IsConnected)
                {
                    this.IsConnected = false;
                    this.SelectedSystem = null;
                    this.SelectedCompany = null;
                }
                else
                {
                    this.IsBusy = true;
                    // IsBusy brackets the await so the view can block input while ConnectAsync
                    // runs.
                    string result = await this.ConnectAsync();
                    this.IsBusy = false;
                    if (result != null)
                        this.OnShowMessage(new ShowMessageEventArgs(result, "Connect"));
                    // Systems keeps the first company seen for each distinct SystemDatabase; for
                    // example, companies A, B and C with system databases S1, S1 and S2 give
                    // Systems = [A, C]. After a failed connect allCompanies was cleared above, so
                    // Systems stays empty.
                    foreach (var company in this.allCompanies)
                    {
                        if (this.systems.FirstOrDefault(c => c.SystemDatabase == company.SystemDatabase) == null)
                            this.systems.Add(company);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the XML file into a CSV with one column per property of ImportUserType. The
        /// header row lists the property names, and each Users/User element gives one row. Returns
        /// false only for an XmlException, after logging it and showing it to the user; the caller
        /// then stops the import.
        /// </summary>
        private async Task<bool> CopyXmlToCsvAsync(string xmlPathName, string csvPathName, IProgress<int> progress)
        {
            return await Task.Run(() =>
             {
                 try
                 {
                     var xdoc = XDocument.Load(xmlPathName);
                     using (var fileStream = File.OpenWrite(csvPathName))
                     using (System.IO.TextWriter textWriter = new StreamWriter(fileStream))
                     using (CsvWriter csvWriter = new CsvWriter(textWriter))
                     {
                         var rowNumber = 0;
                         csvWriter.Configuration.HasHeaderRecord = true;
                         var properties = new PropertyHelper(this.SelectedCreateUserApp.ImportUserType);
                         foreach (var prop in properties.Properties)
                             csvWriter.WriteField(prop);

                         csvWriter.NextRecord();
                         // A missing child element becomes an empty field, so every row has the
                         // same column count as the header.
                         foreach (var xuser in xdoc.XPathSelectElements("Users/User"))
                         {
                             // Reports the index before it increments, so the first user reports
                             // 0, the second 1, and so on.
                             if (progress != null)
                                 progress.Report(rowNumber++);
                             foreach (var prop in properties.Properties)
                                 csvWriter.WriteField(xuser.GetChildTextValue(prop) ?? string.Empty);
                             csvWriter.NextRecord();
                         }
                     }
                 }
                 catch (XmlException xmlex)
                 {
                     Log.Write(xmlex.ToString());
                     this.OnShowMessage(new ShowMessageEventArgs(xmlex.Message, "XML Error"));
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
            this.RequestCloseWindow?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Imports every row of the CSV on a background task, keeping the failed rows in a
        /// temporary CSV and their errors in a temporary log. It then waits for the progress timer
        /// to finish before offering to save both files. The temporary files are deleted in the
        /// finally block whether or not they are saved.
        /// </summary>
        private async Task ImportUsersAsync(string csvPathname, IProgress<int> progress)
        {
            this.StatusMessage = string.Empty;
            this.StatusBarItem1 = string.Empty;
            this.StatusBarItem2 = string.Empty;
            this.StatusBarItem3 = string.Empty;
            this.StatusBarItem4 = "Running";
            // Both temp files are created up front; the finally block at the end deletes them on
            // every path after the background task completes.
            string templCsvPathName = Path.GetTempFileName();
            string tempLogPathName = Path.GetTempFileName();
            string statusMessage = string.Empty;
            int successfullyCreated = 0;
            int importFailures = 0;
            int validateFailures = 0;

            // Starts the progress timer with row 0 before any rows are read.
            this.UpdateProgress(true, 0, false);
            // The task's result becomes saveErrors: true when at least one row failed and was
            // copied to the temporary CSV.
            bool saveErrors = await Task.Run(() =>
            {
                bool result = false;
                try
                {
                    var importErrors = new ImportErrors();
                    var shortLog = new ImportErrors();

                    char? delim = DelimitedFile.DetectDelimiter(csvPathname, 1, ',', '\t');
                    // A null or '\0' delimiter aborts the import without opening any file, and the
                    // user is shown an error.
                    if (delim != null && delim != '\0')
                    {
                        var properties = new PropertyHelper(this.SelectedCreateUserApp.ImportUserType);

                        using (System.IO.TextReader textReader = File.OpenText(csvPathname))
                        using (CsvReader csvReader = new CsvReader(textReader))
                        using (FileStream goodCsvFileStream = System.IO.File.OpenWrite(templCsvPathName))
                        using (System.IO.TextWriter goodCsvTextWriter = new StreamWriter(goodCsvFileStream))
                        using (CsvWriter2 goodCsvWriter = new CsvWriter2(goodCsvTextWriter))
                        using (FileStream logFileStream = System.IO.File.OpenWrite(tempLogPathName))
                        using (System.IO.TextWriter logTextWrtier = new StreamWriter(logFileStream))
                        using (var dataAccess = Activator.CreateInstance(this.SelectedCreateUserApp.DataAccessType) as IDataAccess)
                        {
                            // Reconnects with the selected company's system and company databases;
                            // a failed connect throws and is reported by the general catch below.
                            if (!dataAccess.Connect(this.SqlServer, this.SqlLoginId, this.SqlPassword, this.SelectedCompany.SystemDatabase, this.SelectedCompany.CompanyDatabase))
                                throw new Exception("IDataAccess.Connect() failed");

                            // The header is read case-insensitively and trimmed, and missing
                            // fields do not throw. A short or long row therefore reaches the
                            // explicit column-count check below instead of failing in the reader.
                            csvReader.Configuration.Delimiter = delim.ToString();
                            csvReader.Configuration.DetectColumnCountChanges = false;
                            csvReader.Configuration.HasHeaderRecord = true;
                            csvReader.Configuration.IsHeaderCaseSensitive = false;
                            csvReader.Configuration.TrimFields = true;
                            csvReader.Configuration.TrimHeaders = true;
                            csvReader.Configuration.WillThrowOnMissingField = false;
                            goodCsvWriter.Configuration.HasHeaderRecord = true;
                            while (csvReader.Read())
                            {
                                if (progress != null)
                                    progress.Report(csvReader.Row);
                                // The header of the input is written once, before the first row,
                                // so the saved CSV keeps the input's column names even when only
                                // later rows fail.
                                if (!goodCsvWriter.HeaderWritten)
                                    goodCsvWriter.WriteHeaderFields(csvReader.FieldHeaders);
                                // The flag is set to true when the current row fails (bad column
                                // count, a failed conversion, or CreateUser rejecting it), and it
                                // decides whether the row is copied to the failed-rows CSV.
                                bool success = false;
                                var user = properties.CreateNew() as IImportUser;
                                // For example, with 5 headers and a row of 4 fields, one error
                                // "Expected 5, Actual 4" is logged and no property is set.
                                if (csvReader.CurrentRecord.Length != csvReader.FieldHeaders.Length)
                                {
                                    success = true;
                                    ++importFailures;
                                    importErrors.Add(ErrorSource.ImportRow, csvReader.Row, "n/a", "n/a", string.Format("Row has invalid number of columns: Expected {0}, Actual {1}", csvReader.FieldHeaders.Length, csvReader.CurrentRecord.Length));
                                }
                                else
                                {
                                    // Every property is tried even after one fails, so one row can
                                    // add several conversion errors and several importFailures
                                    // counts.
                                    foreach (var p in properties.Properties)
                                    {
                                        var value = csvReader.GetField(p);
                                        if (!properties.SetProperty(p, value))
                                        {
                                            success = true;
                                            ++importFailures;
                                            importErrors.Add(ErrorSource.ImportRow, csvReader.Row, p, value, string.Format("Conversion to {0} datatype failed", properties[p].PropertyType.Name));
                                        }
                                    }
                                }

                                // CreateUser is called only for rows whose every property
                                // converted; validation errors are logged per property, or a
                                // single "n/a" entry with the response message when none are
                                // returned.
                                if (!success)
                                {
                                    var response = dataAccess.CreateUser(user);
                                    if (response.Success)
                                        ++successfullyCreated;
                                    else
                                    {
                                        success = true;
                                        ++validateFailures;
                                        if (response.ValidationErrors?.Count() > 0)
                                        {
                                            foreach (var error in response.ValidationErrors)
                                                importErrors.Add(ErrorSource.CreateUser, csvReader.Row, error.PropertyName, error.PropertyValue, error.ErrorMessage);
                                        }
                                        else
                                            importErrors.Add(ErrorSource.CreateUser, csvReader.Row, "n/a", "n/a", response.Message);
                                    }
                                }

                                // Copies the failed row as read and re-adds its errors numbered by
                                // the failed-rows writer's row counter, so the saved log refers to
                                // rows in the saved CSV rather than in the input.
                                if (success)
                                {
                                    result = true;
                                    goodCsvWriter.WriteFields(csvReader.CurrentRecord);
                                    foreach (var error in importErrors.Where(e => e.RowNumber == csvReader.Row))
                                        shortLog.Add(error.ErrorSource, goodCsvWriter.Row, error.PropertyName, error.PropertyValue, error.ErrorMessage);
                                }

                                // The counters are set on the background thread after every row.
                                this.StatusBarItem1 = string.Format("Users Created: {0}", successfullyCreated);
                                this.StatusBarItem2 = string.Format("Import Errors: {0}", importFailures);
                                this.StatusBarItem3 = string.Format("Create Errors: {0}", validateFailures);
                            }

                            // The short log (failed-CSV numbering) goes to the temp log file,
                            // while the status message gets the full error list numbered by input
                            // row.
                            logTextWrtier.Write(shortLog.ToString());

                            statusMessage = importErrors.ToString();
                        }
                    }
                    else
                    {
                        Log.Write("Unable to determine delimiter");
                        statusMessage = "Unable to determine delimeter";
                        this.OnShowMessage(new ShowMessageEventArgs("Unable to determine delimiter", "Error"));
                    }
                }
                catch (CsvTypeConverterException convEx)
                {
                    // The CsvHelper detail stored in the exception's Data is appended to the
                    // message when present; the join skips it when it is empty or missing.
                    Log.Write(StringExtensions.JoinIgnoreEmtpy(System.Environment.NewLine, new[] { convEx.ToString(), convEx.Data["CsvHelper"]?.ToString() }));
                    statusMessage = StringExtensions.JoinIgnoreEmtpy(System.Environment.NewLine, new[] { convEx.Message, convEx.Data["CsvHelper"]?.ToString() });
                    this.OnShowMessage(new ShowMessageEventArgs(StringExtensions.JoinIgnoreEmtpy(System.Environment.NewLine, new[] { convEx.Message, convEx.Data["CsvHelper"]?.ToString() }), "CSV Parse Error"));
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    statusMessage = ex.Message;
                    this.OnShowMessage(new ShowMessageEventArgs(ex.Message, "Error"));
                }
                // On any exception the result stays at its last value, so rows that failed before
                // the error can still be offered for saving.
                return result;
            });
            // Moves the timer from running to the countdown, showing "Processing Complete" with
            // the last row.
            this.UpdateProgress(false, this.processingRow, false);
            this.StatusBarItem4 = "Completed";

            // Wait till the timer finishes processing
            await Task.Run(() =>
              {
                  // Polls the timer for up to 200 × 20 ms = 4 s, which covers the countdown of
                  // about 2.2 s, then pauses 150 ms before updating the status and prompting to
                  // save.
                  int retries = 200;
                  while (this.timer.IsEnabled && retries-- > 0)
                      Thread.Sleep(20);
                  Thread.Sleep(150);
              });

            this.StatusMessage = statusMessage;

            try
            {
                if (saveErrors)
                {
                    var csvSavePathName = this.GetSavePathName?.Invoke("Save failed rows to a new CSV file?");

                    if (!string.IsNullOrWhiteSpace(csvSavePathName))
                    {
                        // The log file sits next to the chosen CSV with ".log" added to the full
                        // name; for example, failed.csv gives failed.csv.log.
                        var logSavePathName = Path.ChangeExtension(csvSavePathName, Path.GetExtension(csvSavePathName) + ".log");
                        // The copy is made from the temp files, which are then removed in the
                        // finally block; existing target files are overwritten because
                        // FileMode.Create is used.
                        using (var csvFileStream = File.OpenRead(templCsvPathName))
                        using (var csvNewFileStream = File.Open(csvSavePathName, FileMode.Create, FileAccess.Write, FileShare.Write))
                        using (var logFileStream = File.OpenRead(tempLogPathName))
                        using (var logNewFileStream = File.Open(logSavePathName, FileMode.Create, FileAccess.Write, FileShare.Write))
                        {
                            csvFileStream.CopyTo(csvNewFileStream);
                            logFileStream.CopyTo(logNewFileStream);
                        }
                    }
                }
            }
            finally
            {
                if (File.Exists(templCsvPathName))
                    File.Delete(templCsvPathName);
                if (File.Exists(tempLogPathName))
                    File.Delete(tempLogPathName);
            }
        }


        private bool ImportUsersCommand_CanExecute()
        {
            // File.Exists returns false for a null or missing path, so the command stays disabled
            // until a company is selected and the file is present.
            return this.SelectedCreateUserApp != null && File.Exists(this.ImportPathname) && this.IsCompanySelected;
        }

        private async void ImportUsersCommand_Execute()
        {
            // Two progress callbacks differ only in the header text ("Processing XML" or
            // "Processing Row"). Each Progress<int> is created on the UI thread, so reports are
            // posted back to it.
            Action<int> updateSaveProgress = rowNumber => { this.UpdateProgress(true, rowNumber, true); };
            Action<int> updateProgress = rowNumber => { this.UpdateProgress(true, rowNumber, false); };

            if (this.ImportUsersCommand.CanExecute())
            {
                string importFile = this.ImportPathname;
                string tempCsvFile = null;
                try
                {
                    // An .xml file, matched case-insensitively, is converted to a temp CSV first
                    // and the import then reads that CSV. A conversion that returns false ends the
                    // command, and the finally block still deletes the temp file.
                    if (Path.GetExtension(this.ImportPathname).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        tempCsvFile = Path.GetTempFileName();
                        if (await this.CopyXmlToCsvAsync(importFile, tempCsvFile, new Progress<int>(updateSaveProgress)))
                            importFile = tempCsvFile;
                        else
                            return;
                    }
                    await this.ImportUsersAsync(importFile, new Progress<int>(updateProgress));
                }
                catch (Exception ex)
                {
                    Log.Write(ex.ToString());
                    this.OnShowMessage(new ShowMessageEventArgs(ex.Message, "Error"));
                }
                finally
                {
                    // tempCsvFile is null for CSV input; File.Exists(null) returns false, so
                    // nothing is deleted.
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
        /// When the Tag is null, a run is in progress and each tick only copies processingRow to
        /// the screen. When it holds a count, the run has finished: each tick shows "Processing
        /// Complete" and decrements the count, and at 0 it stops the timer and resets IsProcessing
        /// and the row display.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            int? timeRemaining = this.timer.Tag as int?;
            if (timeRemaining != null)
            {
                this.ProcessingHeaderMessage = "Processing Complete";
                this.ProcessingRowMessage = this.processingRow.ToString();
                if (timeRemaining.Value > 0)
                    this.timer.Tag = timeRemaining.Value - 1;
                else
                {
                    this.timer.IsEnabled = false;
                    this.timer.Tag = null;
                    this.IsProcessing = false;
                    this.processingRow = 0;
                    this.ProcessingRowMessage = string.Empty;
                }
            }
            else
                this.ProcessingRowMessage = this.processingRow.ToString();
        }

        /// <summary>
        /// With inProcess true it records the row and header text; with false it starts the
        /// countdown by setting Tag to 10 unless one is already set. If the timer is stopped it is
        /// restarted with a null Tag, IsProcessing is set, and the row is shown at once.
        /// </summary>
        private void UpdateProgress(bool inProcess, int rowNumber, bool isXml)
        {
            if (inProcess)
            {
                this.ProcessingHeaderMessage = isXml ? "Processing XML" : "Processing Row";
                this.processingRow = rowNumber;
            }
            else
            {
                if (this.timer.Tag == null)
                    this.timer.Tag = 10;
            }

            // Only the first report of a run, made while the timer is stopped, starts the timer;
            // later reports only update processingRow and wait for the next tick.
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
                // A null result from the view's picker, or a missing delegate, leaves
                // ImportPathname as it is; any other value goes through the property's file check.
                string filename = this.GetImportPathname?.Invoke();
                if (filename != null)
                    this.ImportPathname = filename;
            }
        }

        private bool ViewLogCommand_CanExecute()
        {
            return File.Exists(Program.LogFile);
        }

        private void ViewLogCommand_Execute()
        {
            // Opens the log file with the program that Windows associates with its file type.
            if (this.ViewLogCommand.CanExecute())
                Process.Start(Program.LogFile);
        }
    }
}
