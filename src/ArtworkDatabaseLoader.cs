using System;

using CALMETIX;
using CALMETIX.Parsers.Artwork;

/// <summary>
/// Loads an ArtworkDB file
/// </summary>
internal sealed partial class ArtworkDatabaseLoader : DeviceTaskBase
{
    /// <summary>
    /// Reloads the ArtworkDB and assigns all the images in the ArtworkDB to the album list.
    /// </summary>
    public override void LoadDatabase()
    {
        // A missing ArtworkDB is not an error here; the album list is left unset and nothing is
        // logged.
        if( !m_ipod.FileSystem.FileExists( FilePath ) ) return;
        
        m_artdbRoot = new ArtworkDBRoot();
        try
        {
            this.RebuildElement( m_artdbRoot );

            // Both casts assume the file holds an images dataset and an albums dataset; any
            // failure falls to the catch below and leaves the album list partly built.
            ArtworkImageDatabase imageList = ((ArtworkImageRootElement)m_artdbRoot.GetDatasetOfType( ArtworkTableKind.Images ).GetElement()).GetImageLists();
            m_albumList = ((PlaylistIndexElement)m_artdbRoot.GetDatasetOfType( ArtworkTableKind.Albums ).GetElement()).GetAlbumLists();

            foreach( IPodImage artwork in imageList.GetImages() )
             artwork.SetSaveSlotSpaceAllocation( true );

            // Assign finally to the DataSets
            m_albumList.AssignImages( imageList );
        }
        catch( Exception e )
        {
            DebugLogger.LogException( e );
        }
        // This runs whether or not the load succeeded, so the trace does not signal success.
        System.Diagnostics.Trace.WriteLine( t.he( -1842942801 ) + DatabaseName );
    }
}
