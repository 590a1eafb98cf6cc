/*
 * Shows log events in a grid as a DataTable, taken either from an in-memory log target
 * (LoadCurrentLog) or from a file the user picks (BrowseFile). Both paths store the events in
 * AllLogs and call Load, which gathers the property keys and hands them to GenerateDataTable. That
 * method consolidates duplicate messages through LoggerUtils and replaces Data. Changing
 * DuplicateRowThreshold rebuilds the table from AllLogs, so the grid stays in step with the
 * setting.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using NLog.Targets;
using brabedex.Services.Logging;
using brabedex.Models.Logs;
using Podium.Shared.Config;
using Podium.Shared.Models;
using brabedex.Services.Auth;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace brabedex.ViewModels;

public class LogViewModel : BaseViewModel
{
    private DataTable _data = new DataTable();
    public DataTable Data
    {
        get => _data;
        set
        {
            _data = value;
            OnPropertyChanged(nameof(Data));
        }
    }

    /// <summary>
    /// Maximum number of lines of a property value shown before the rest is collapsed into a row
    /// count.
    /// </summary>
    private int _duplicateRowThreshold = 3;
    public int DuplicateRowThreshold
    {
        get => _duplicateRowThreshold;
        set
        {
            _duplicateRowThreshold = value;
            // The table is rebuilt before the change is announced, so bindings see the new
            // threshold with Data already regenerated.
            Load(AllLogs);
            OnPropertyChanged(nameof(DuplicateRowThreshold));
        }
    }

    private List<LogEvent> AllLogs { get; set; }
    private string _selectedFilePath = "...";
    public string SelectedFilePath
    {
        get { return _selectedFilePath; }
        set
        {
            _selectedFilePath = value;
            OnPropertyChanged(nameof(SelectedFilePath));
        }
    }
    public ICommand LoadLogsCommand { get; }

    public LogViewModel()
    {
        AllLogs = new List<LogEvent>();
        LoadLogsCommand = new RelayCommand(BrowseFile);
    }

    /// <summary>
    /// Columns 0 to 3 are fixed (time, severity, message, exception), and each property key gets
    /// the next column starting at index 4, so keys A and B become columns 4 and 5.
    /// </summary>
    public void GenerateDataTable(List<string> properties, List<LogEvent> logs)
    {
        DataTable dt = new DataTable();

        dt.Columns.Add("Time");
        dt.Columns.Add("Severity");
        dt.Columns.Add("Message");
        dt.Columns.Add("Exception");

        var propertyIndexDict = new Dictionary<string, int>();
        var nextPropertyCol = 4;
        foreach (var property in properties)
        {
            propertyIndexDict[property] = nextPropertyCol++;
            dt.Columns.Add(property);
        }

        // Rows are built from the consolidated list as LoggerUtils returns it, not from the raw
        // events.
        var consolidatedLogs = LoggerUtils.ConsolidateDuplicateLogMessage(logs);
            
        foreach (var log in consolidatedLogs)
        {
            var row = new List<object>();
            row.Add(log.Time);
            row.Add(log.Level);
            row.Add(log.Message);
            row.Add(log.Exception);

            if (log.Properties != null)
            {

                foreach (var p in propertyIndexDict)
                {
                    // A missing or null property becomes an empty cell, so the row keeps one value
                    // per property column.
                    if (log.Properties.ContainsKey(p.Key) && log.Properties[p.Key] != null)
                    {
                        var propertyValue = log.Properties[p.Key];
                        var rows = propertyValue.Split('\n');
                        // With the default threshold of 3, a five-line value shows its first three
                        // lines followed by a line reading "...5 rows". A threshold of 0 or less
                        // keeps no lines and leaves only the count.
                        if (rows.Length > DuplicateRowThreshold)
                        {
                            var firstRows = string.Join("\n", rows.Take(DuplicateRowThreshold));

                            row.Add($"{firstRows}\n...{rows.Length} rows");
                        }
                        else
                        {
                            row.Add(log.Properties[p.Key]);
                        }
                    }
                    else
                    {
                        row.Add("");
                    }
                }
            }

            dt.Rows.Add(row.ToArray());
        }

        Data = dt;
    }

    /// <summary>
    /// Load the current log file and display it in the datagrid.
    /// </summary>
    public void LoadCurrentLog()
    {
        // Render the file target's name to get the current log file path
        var fileTarget = NLog.LogManager.Configuration?.FindTargetByName<FileTarget>("file");
        // The file name is rendered with a null event, so only the parts of the layout that do not
        // depend on a particular event appear in the path.
        SelectedFilePath = fileTarget?.FileName.Render(NLog.LogEventInfo.CreateNullEvent());
        var logTarget = NLog.LogManager.Configuration.FindTargetByName<MemoryTarget>("podium");
        // Each entry held by the memory target is a JSON string, deserialized into a LogEvent, and
        // the result replaces AllLogs.
        AllLogs = logTarget.Logs
                            .Select(l => JsonConvert.DeserializeObject<LogEvent>(l))
                            .ToList();
        Load(AllLogs);
    }

    /// <summary>
    /// The dialog opens in the per-version Logs folder under the user's roaming application data,
    /// and nothing is loaded if the user cancels.
    /// </summary>
    private void BrowseFile(object parameter)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Title = "Select a file";
        openFileDialog.Filter = "All files (*.*)|*.*";
        openFileDialog.Multiselect = false;
        var appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        var logsFolder = "Autodesk\\Revit\\Addins\\" + Constants.REVIT_VERSION + "\\Podium\\Logs";
        openFileDialog.InitialDirectory = Path.Combine(appDataFolder, logsFolder);
        openFileDialog.RestoreDirectory = true;

        if (openFileDialog.ShowDialog() == true)
        {
            SelectedFilePath = openFileDialog.FileName;
            AllLogs = LoggerUtils.LoadLogFile(SelectedFilePath);
            Load(AllLogs);
        }
    }

    private void Load(List<LogEvent> logs)
    {
        // Collects each property key once across all events that have properties; these keys
        // become the extra columns.
        var propertyKeys = logs.Where(l => l.Properties != null).SelectMany(l => l?.Properties.Keys).Distinct().ToList();
        GenerateDataTable(propertyKeys,logs);
    }
}
