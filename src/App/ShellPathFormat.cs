/*
 * Item formats for shell change notification: masking with Type (255) gives the format, while
 * Flush and FlushNoWait are separate high bits.
 */
namespace App {
    using System;
    
    
    internal enum ShellPathFormat
    {
        
        IDList = 0,
        
        AnsiPath = 1,
        
        AnsiPrinter = 2,
        
        DWord = 3,
        
        WidePath = 5,
        
        WidePrinter = 6,
        
        Type = 255,
        
        Flush = 4096,
        
        FlushNoWait = 8192,
    }
}
