/*
 * Declares a four-level check result, from Ok at 0 to Bad at 3.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Work_Hub.Tools;

public enum CheckState { Ok, Info, Warn, Bad }
