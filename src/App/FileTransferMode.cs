/*
 * Chooses whether a file transfer moves or copies, with Default at zero.
 */
namespace App {
    internal enum FileTransferMode
    {
        
        Default = 0,
        
        Move = 1,
        
        Copy = 2,
    }
}
