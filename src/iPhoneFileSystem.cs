/*
 * Connects to an iPhone through its connection listener. It returns this object only when device
 * info was obtained and the iTunes folder exists, and null otherwise.
 */
using System;
using ICL;
using CALMETIX;
using CALMETIX.IPodDevice.FileSystems;

/// <summary>
/// Represents an iPhone file system.
/// </summary>
internal sealed partial class IPhoneFileSystem : DeviceFileSystem 
{
    /// <summary>
    /// Connects to the iPhone and checks that its iTunes folder exists.
    /// </summary>
    internal override DeviceFileSystem Connect()
    {
        try
        {
            IPhoneConnectionListener.ListenForEvents( FileSystemAccess.None );
            // A thrown exception is only logged; the outcome is then decided by the IPhoneInfo
            // check below.
            IPhoneInfo = IPhoneConnectionListener.WaitForSingleConnection( 10 );
        }
        catch( Exception exception )
        {
            DebugLogger.LogException( exception );
        }

        if( IPhoneInfo == null )
        {
            System.Diagnostics.Trace.WriteLine( "Failed to obtain iPhone info" );
        }
        else
        {
            System.Diagnostics.Trace.WriteLine("Succesfully obtained iPhone info");

            if (DirectoryExists(ITunesFolderPath))
            {
                return this;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine( "Directory " + ITunesFolderPath + " doesn't exist" );
            }
        }

        // Callers get null both when no device info was obtained and when the iTunes folder is
        // missing.
        return null;
    }
}
