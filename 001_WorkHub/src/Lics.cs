/*
 * Declares a plain value type with thirty-two public fields and no behaviour: four strings, then
 * twenty-six integers, one more string and a bool.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Windows;
using Work_Hub.Interfaces;

namespace Work_Hub;

/// <summary>
/// As a struct, assignment copies every field, and default(Lics) leaves the strings null, integers
/// zero and P32 false.
/// </summary>
public struct Lics
{
    public string P1;
    public string P2;
    public string P3;
    public string P4;
    public int P5;
    public int P6;
    public int P7;
    public int P8;
    public int P9;
    public int P10;
    public int P11;
    public int P12;
    public int P13;
    public int P14;
    public int P15;
    public int P16;
    public int P17;
    public int P18;
    public int P19;
    public int P20;
    public int P21;
    public int P22;
    public int P23;
    public int P24;
    public int P25;
    public int P26;
    public int P27;
    public int P28;
    public int P29;
    public int P30;
    public string P31;
    public bool P32;
}
