/*
 * Names date buckets running from Today back to Earlier, with None as zero.
 */
namespace App {
    internal enum DateRange
    {
        
        None = 0,
        
        Today = 1,
        
        ThisWeek = 2,
        
        ThisMonth = 3,
        
        PreviousMonth = 4,
        
        ThisYear = 5,
        
        LastYear = 6,
        
        Earlier = 7,
    }
}
