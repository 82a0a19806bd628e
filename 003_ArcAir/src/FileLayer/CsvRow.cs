/*
 * Field strings of one CSV line, plus the text written from them.
 */
using System.Collections.Generic;

namespace ArcAir.FileLayer;

public class CsvRow : List<string>
{
    private string _LineText;

    public string LineText
    {
        get { return _LineText; }
        set { _LineText = value; }
    }
}
