/*
 * Holds one public holiday record as settable properties for data binding. Every property except
 * Code raises PropertyChanged on each assignment, even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Attendance.Attendance1;

public class PublicHolidayItem : INotifyPropertyChanged
{
    /// <summary>
    /// Plain auto-property: changing Code raises no notification, so bound views will not see it.
    /// </summary>
    public int Code { get; set; }

    private string _arabicName      = "";
    private string _englishName     = "";
    /// <summary>
    /// Both dates default to the moment of construction, including its time of day.
    /// </summary>
    private DateTime _startDate     = DateTime.Now;
    private DateTime _endDate       = DateTime.Now;
    /// <summary>
    /// TotalDays is stored as given; setting StartDate or EndDate does not recompute it.
    /// </summary>
    private int      _totalDays     = 1;
    private int      _holidayYear   = DateTime.Now.Year;
    private bool     _isRecurring;
    private bool     _appliesToAll  = true;

    public string ArabicName
    {
        get => _arabicName;
        set { _arabicName = value; OnP(nameof(ArabicName)); }
    }

    public string EnglishName
    {
        get => _englishName;
        set { _englishName = value; OnP(nameof(EnglishName)); }
    }

    public DateTime StartDate
    {
        get => _startDate;
        set { _startDate = value; OnP(nameof(StartDate)); }
    }

    public DateTime EndDate
    {
        get => _endDate;
        set { _endDate = value; OnP(nameof(EndDate)); }
    }

    public int TotalDays
    {
        get => _totalDays;
        set { _totalDays = value; OnP(nameof(TotalDays)); }
    }

    public int HolidayYear
    {
        get => _holidayYear;
        set { _holidayYear = value; OnP(nameof(HolidayYear)); }
    }

    public bool IsRecurring
    {
        get => _isRecurring;
        set { _isRecurring = value; OnP(nameof(IsRecurring)); }
    }

    public bool AppliesToAll
    {
        get => _appliesToAll;
        set { _appliesToAll = value; OnP(nameof(AppliesToAll)); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Passes the property name to subscribers and does nothing when none are attached.
    /// </summary>
    private void OnP(string n) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
