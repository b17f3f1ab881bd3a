/*
 * Parses two kinds of tool output: a fixed-width drive table into LtoDrive objects, and a
 * 'Drives:' line of drive roots into letters. In the table, the first line gives the column names
 * and the second has one dash run per column, whose lengths set the column widths. Each later line
 * is one drive, cut into cells by those widths. Malformed input raises
 * LtfsReturnValueValidationException or ParseException rather than giving partial results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Exceptions;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;

namespace FenleNex.Win.Canister.HardwareInterface.Util;

public static class ParsingUtil
{
    public static List<ILtoDrive> ParseIBMDrivesResult(string parseString)
    {
        var drives = new List<ILtoDrive>();
        // Lines are split on '\n' only and blank lines are dropped; with fewer than three lines
        // the result is empty.
        var unparsedDrives = parseString.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        List<string>? headers = null;
        List<int>? columnWidths = null;
        for (var lineIndex = 0; lineIndex < unparsedDrives.Length; lineIndex++)
        {
            switch (lineIndex)
            {
                case 0:
                    headers = GetHeaders(unparsedDrives[lineIndex]);
                    continue;
                case 1:
                    columnWidths = GetColumnWidths(unparsedDrives[lineIndex]);
                    continue;
                default:
                {
                    // Rows only come after both the header and width lines, so the null-forgiving
                    // operators here always see set values.
                    var drive = CreateDrive(unparsedDrives[lineIndex], headers!, columnWidths!);
                    drives.Add(drive);
                    break;
                }
            }
        }
        return drives;
    }

    private static List<string> GetHeaders(string headerLine)
    {
        // Header names cannot contain spaces, since each space-separated word becomes one header.
        return new List<string>(headerLine.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
    }

    private static List<int> GetColumnWidths(string dashedLine)
    {
        var dashRuns = dashedLine.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        var columnWidths = new List<int>();
        foreach (var entry in dashRuns)
        {
            // A run holding any character other than '-' throws; e.g. '-------- ------' gives
            // widths 8 and 6.
            ValidateDashedFormat(entry);
            columnWidths.Add(entry.Length);
        }
        return columnWidths;
    }

    private static void ValidateDashedFormat(string entry)
    {
        if (entry.Any(c => !"-".Contains(c)))
        {
            throw new LtfsReturnValueValidationException("Dashed separator is not valid");
        }
    }

    private static ILtoDrive CreateDrive(string deviceStringEntry, List<string> headers, List<int> columnWidths)
    {
        var unassignedContent = GetUnassignedContentFromDeviceString(deviceStringEntry, columnWidths);
        ValidateContentWithHeaders(unassignedContent, headers);
        // Lookups use exact, case-sensitive header names. A missing Assigned, Address or Serial
        // column gives null, a missing Status column throws, and an unrecognised status text falls
        // back to RESET.
        var assigned = GetContent(headers, unassignedContent, "Assigned");
        var address = GetContent(headers, unassignedContent, "Address");
        var serial = GetContent(headers, unassignedContent, "Serial");
        var ltoStatusEnumIsSet = Enum.TryParse<LtoDriveStatus>(
                                     GetContent(headers, unassignedContent, "Status") ??
                                     throw new LtfsReturnValueValidationException("Could not parse LTO device status"),
                                     true, out var status);
        return new LtoDrive(assigned, address, serial, ltoStatusEnumIsSet ? status : LtoDriveStatus.RESET);
    }

    private static string? GetContent(List<string> headers, List<string> content, string keyword)
    {
        string? value = null;
        var columnIndex = headers.FindIndex(i => i == keyword);
        if (columnIndex >= 0)
        {
            value = content[columnIndex];
        }
        return value;
    }

    private static void ValidateContentWithHeaders(List<string> content, List<string> headers)
    {
        // Content always has one cell per width, so this check fails when the header line and the
        // dashed line disagree on the column count.
        if (content.Count != headers.Count)
        {
            throw new LtfsReturnValueValidationException(
                $"Number of headers {headers.Count} not equal to number of content {content.Count}");
        }
    }

    private static List<string> GetUnassignedContentFromDeviceString(string deviceStringEntry, List<int> columnWidths)
    {
        var unassignedData = new List<string>();
        // Each cell spans its width plus one separator; widths 8 and 6 cut cells at 0..8 and
        // 9..15. Padding to the full length lets a row whose final cell is shorter than its column,
        // or empty, still be cut at full length.
        deviceStringEntry = deviceStringEntry.PadRight(columnWidths.Sum(width => width + 1));
        var startIndex = 0;
        foreach (var maxEntryLength in columnWidths)
        {
            var adjustedMaxEntryLength = maxEntryLength + 1;
            unassignedData.Add(deviceStringEntry.Substring(startIndex, adjustedMaxEntryLength).Trim(' '));
            startIndex += adjustedMaxEntryLength;
        }
        return unassignedData;
    }

    /// <summary>
    /// Expects text like 'Drives: C:\ D:\'. After the seven-character prefix, each four-character
    /// group must be a whitespace character, an uppercase letter, a colon and a backslash, and only
    /// the letter is kept, giving C and D.
    /// </summary>
    public static List<char> ParseFsUtilDrivesResult(string returnValue)
    {
        returnValue = returnValue.Trim().Trim('\n');
        return GetFourCharLetterString(ValidateAndSkipFirstCharacters(0, returnValue), returnValue);
    }

    private static List<char> GetFourCharLetterString(int readIndex, string returnValue)
    {
        var driveLetters = new List<char>();
        // A trailing group shorter than four characters is ignored.
        while (returnValue.Length >= readIndex + 4)
        {
            var fourCharSet = returnValue.Substring(readIndex, 4);
            if (!Regex.Match(fourCharSet, @"\s[A-Z][:][\\]").Success)
            {
                throw new ParseException("Regex validation error for \"" + fourCharSet + "\"");
            }
            driveLetters.Add(fourCharSet[1]);
            readIndex += 4;
        }
        return driveLetters;
    }

    private static int ValidateAndSkipFirstCharacters(int readIndex, string returnValue)
    {
        if (!returnValue.Substring(readIndex).StartsWith("Drives:", StringComparison.Ordinal))
        {
            throw new ParseException("Return value does not start with \"Drives:\"");
        }
        return readIndex + 7;
    }
}
