/*
 * Writes rows of strings as delimited text lines through a StreamWriter. WriteRow joins a row's
 * values with a comma or a given separator, and replaces commas with periods in any value
 * containing a quote or comma, unless it starts with a quote. It stores the joined text on the row
 * and writes it as one line. WriteLine(name, value) builds a two-value row, formatting the value
 * with the writer's FormatProvider.
 */
namespace ArcAir.FileLayer;

using System.IO;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Text;

public class CsvFileWriter : StreamWriter
{
    public CsvFileWriter(Stream stream)
        : base(stream)
    {
    }

    public CsvFileWriter(string filename)
        : base(filename)
    {
    }

    public CsvFileWriter(string path, bool append)
        : base(path, append)
    {
    }

    public CsvFileWriter(string path, bool append, Encoding encoding)
        : base(path, append, encoding)
    {
    }

    /// <summary>
    /// A row of a name and its value.
    /// </summary>
    public new void WriteLine(string name, object value)
    {
        // Convert.ToString returns an empty string for a null value, so the row always holds two
        // entries.
        WriteRow(new CsvRow { name, Convert.ToString(value, FormatProvider) });
    }

    public void WriteRow(CsvRow row)
    {
        var builder = new StringBuilder();
        var first = true;
        foreach (var value in row)
        {
            if (!first)
            {
                builder.Append(',');
            }

            // Example: a,b is written as a.b, while "a,b" stays unchanged because it starts with a
            // quote; a null value appends nothing.
            if (value != null && value.IndexOfAny(new[] { '"', ',' }) != -1 && value[0] != '"')
            {
                builder.Append(value.Replace(',', '.'));
            }
            else
            {
                builder.Append(value);
            }

            first = false;
        }

        row.LineText = builder.ToString();
        // This resolves to the single-string StreamWriter overload, which writes the text followed
        // by the line terminator.
        WriteLine(row.LineText);
    }

    public void WriteRow(CsvRow row, string splitChar)
    {
        var builder = new StringBuilder();
        var first = true;
        foreach (var value in row)
        {
            if (!first)
            {
                builder.Append(splitChar);
            }

            if (value != null && value.IndexOfAny(new[] { '"', ',' }) != -1 && value[0] != '"')
            {
                builder.Append(value.Replace(',', '.'));
            }
            else
            {
                builder.Append(value);
            }

            first = false;
        }

        row.LineText = builder.ToString();
        WriteLine(row.LineText);
    }
}
