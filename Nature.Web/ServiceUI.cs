/*
 * Holds a helper that reports whether a string converts to a 32-bit integer.
 */
using System;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model;
using Aspose.Words;

public class ServiceUI
{
    public ServiceUI()
    {
    
    }
    public static bool isNum(string str)
    {
        try
        {
            // A null string converts to 0 and counts as numeric. Bad format or overflow returns
            // false.
            Convert.ToInt32(str);
        }
        catch
        {
            return false;
        }
        return true;
    }

}
