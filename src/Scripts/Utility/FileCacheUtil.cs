using System.IO;
using USEncoder;
using UnityEngine;
using StringBufferTemporary;

public class FileCacheUtil {

    /// <summary>
    /// 15 days × 86400 = 1296000. The expiry check only means 15 days if Util.toUTC counts seconds.
    /// </summary>
    private const long defaultExpire = 1296000L;    //15日

    public FileCacheUtil() {
    }

    /// <summary>
    /// キャッシュファイルを保存するディレクトリ
    /// </summary>
    private static string cachePath = null;

    /// <summary>
    /// キャッシュ保存ディレクトリを返却します。
    /// </summary>
    /// <returns>Cache path.</returns>
    public static string getCachePath() {
        // Computed once on first use and then reused as Util.getCachePath() + "/cache".
        if ( cachePath == null ) {
            cachePath = Util.getCachePath();
            cachePath = cachePath + "/cache";
        }
        return cachePath;
    }

    /// <summary>
    /// ディレクトリのファイルサイズを計算します
    /// </summary>
    /// <returns>The cache size.</returns>
    /// <param name="filePath">File path.</param>
    public static long getCacheSize( string filePath ) {
        System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo( filePath );
        return getCacheSize( dirInfo );
    }

    /// <summary>
    /// Recurses into every subdirectory, so the result is the byte total of all nested files.
    /// GetFiles throws if the directory does not exist.
    /// </summary>
    private static long getCacheSize( System.IO.DirectoryInfo dirInfo ) {
        long size = 0;
        System.IO.FileInfo[] filesInfo = dirInfo.GetFiles();
        foreach ( System.IO.FileInfo fileInfo in filesInfo ) {
            size += fileInfo.Length;
        }
        System.IO.DirectoryInfo[] dirsInfo = dirInfo.GetDirectories();
        foreach ( System.IO.DirectoryInfo dirInfo2 in dirsInfo ) {
            size += getCacheSize( dirInfo2 );
        }
        return size;
    }

    /// <summary>
    /// ディレクトリの存在確認
    /// </summary>
    /// <returns><c>true</c>, if exist directory was ised, <c>false</c> otherwise.</returns>
    /// <param name="dirPath">Directory path.</param>
    public static bool isExistDir( string dirPath ) {
        return Directory.Exists( dirPath );
    }

    /// <summary>
    /// ディレクトリとにある全てのファイルを削除します
    /// </summary>
    /// <param name="filePath">File path.</param>
    public static void deleteCacheDir( string filePath ) {
        // With recursive set to true, subdirectories and their files are removed as well. This
        // throws if the directory is missing.
        Directory.Delete( filePath, true );
    }

    /// <summary>
    /// ディレクトリ内の全ファイルを削除します
    /// </summary>
    /// <param name="dirPath">Dir path.</param>
    public static void deleteCacheDirInFiles( string dirPath ) {
        // Only the top-level files are deleted. Subdirectories and their contents stay.
        DirectoryInfo dirInfo = new DirectoryInfo( dirPath );
        FileInfo[] fileInfos = dirInfo.GetFiles();
        foreach ( FileInfo fileInfo in fileInfos ) {
            fileInfo.Delete();
        }
    }

    /// <summary>
    /// ファイルの保存期間を確認します
    /// </summary>
    /// <returns><c>true</c>, if cache file was ised, <c>false</c> otherwise.</returns>
    /// <param name="fileFullname">File fullname.</param>
    public static bool isCacheFile( string fileFullname, long expire = defaultExpire ) {
        // A missing file returns false. An expired file is deleted, so a later Load of the same
        // name fails.
        if ( System.IO.File.Exists( fileFullname ) ) {
            bool ret = true;
            long currentUTC = Util.toUTC( System.DateTime.Now );
            System.DateTime time = System.IO.File.GetLastWriteTime( fileFullname );
            long savetimeUTC = Util.toUTC( time );
            // An expire of 0 disables expiry. With the default, a file last written 16 days ago is
            // deleted and false is returned.
            if ( ( expire != 0 ) && ( savetimeUTC < ( currentUTC - expire ) ) ) {
                System.IO.File.Delete( fileFullname );
                ret = false;
            }
            return ret;
        }
        return false;
    }

    /// <summary>
    /// 指定ファイルに、指定データを保存します.
    /// </summary>
    /// <param name="fileFullname">File fullname.</param>
    /// <param name="data">Data.</param>
    public static void putCacheFile( string fileFullname, byte[] data ) {
        // The parent directory is created first because FileStream does not create directories.
        // FileMode.Create overwrites an existing file.
        string dirPath = System.IO.Path.GetDirectoryName( fileFullname );
        if ( !System.IO.Directory.Exists( dirPath ) ) {
            System.IO.Directory.CreateDirectory( dirPath );
        }
        using ( System.IO.FileStream file = new System.IO.FileStream( fileFullname, System.IO.FileMode.Create, System.IO.FileAccess.Write ) ) {
            file.Write( data, 0, data.Length );
        }
        data = null;
    }

    /// <summary>
    /// 指定ファイルから、データを取得します
    /// </summary>
    /// <returns><c>true</c>, if cache file was geted, <c>false</c> otherwise.</returns>
    /// <param name="fileFullname">File fullname.</param>
    /// <param name="data">Data.</param>
    public static bool getCacheFile( string fileFullname, ref byte[] data ) {
        string dirPath = System.IO.Path.GetDirectoryName( fileFullname );
        if ( !System.IO.Directory.Exists( dirPath ) || !System.IO.File.Exists( fileFullname ) ) {
            return false;
        }
        using ( System.IO.FileStream file = new System.IO.FileStream( fileFullname, System.IO.FileMode.Open, System.IO.FileAccess.Read ) ) {
            int size = ( int )file.Length;
            if ( data != null ) {
                data = null;
            }
            data = new byte[size];
            // A single Read is trusted to fill the buffer. If it returns fewer bytes, the result
            // is false, but data has still been replaced.
            int end = file.Read( data, 0, size );
            file.Close();
            return ( size == end ) ? true : false;
        }
    }

    /// <summary>
    /// キャッシュパスを返却します。
    /// キャッシュパスは以下
    /// アイコン用 cachePath/icon/ファイル名
    /// エピソード専用 cachePath/マガジンのID/エピソードのID/ファイル名
    /// </summary>
    /// <returns>The path.</returns>
    /// <param name="_FileName">_ file name.</param>
    /// <param name="_MagazineId">_ magazine identifier.</param>
    /// <param name="_EpisodeId">_ episode identifier.</param>
    public static string EncodePath( string _FileName, int _MagazineId = -1, int _EpisodeId = -1 ) {
        Sbt path = Sbt.large + getCachePath();
        // Both ids must differ from -1 to select the episode directory. If either is -1, the path
        // falls back to icon. For example, ("a.png", 3, 12) gives cachePath/3/12/ followed by the
        // Util.md5 result of "a.png".
        if ( _MagazineId != -1 && _EpisodeId != -1 ) {
            path += "/" + _MagazineId + "/" + _EpisodeId;
        } else {
            path += "/icon";
        }
        return ( string )( path + "/" + Util.md5( _FileName ) );
    }

    // デフォルトの保存期間は15日

    /// <summary>
    /// キャッシュファイルを保存します
    /// </summary>
    /// <param name="_FileName">_ file name.</param>
    /// <param name="_DataBytes">_ data bytes.</param>
    /// <param name="_MagazineId">_ magazine identifier.</param>
    /// <param name="_EpisodeId">_ episode identifier.</param>
    public static void Save( string _FileName, byte[] _DataBytes, int _MagazineId = -1, int _EpisodeId = -1 ) {
        putCacheFile( EncodePath( _FileName, _MagazineId, _EpisodeId ), _DataBytes );
    }

    /// <summary>
    /// キャッシュファイルを取得する
    /// </summary>
    /// <returns><c>true</c>, if load was ised, <c>false</c> otherwise.</returns>
    /// <param name="_FileName">_ file name.</param>
    /// <param name="data">_ data bytes.</param>
    /// <param name="_MagazineId">_ magazine identifier.</param>
    /// <param name="_EpisodeId">_ episode identifier.</param>
    public static bool Load( string _FileName, ref byte[] _DataBytes, int _MagazineId = -1, int _EpisodeId = -1 ) {
        // No expiry check here. An expired file still loads until IsExist or isCacheFile removes
        // it.
        return getCacheFile( EncodePath( _FileName, _MagazineId, _EpisodeId ), ref _DataBytes );
    }

    /// <summary>
    /// キャッシュファイルの存在を確認する
    /// </summary>
    /// <returns><c>true</c>, if load was ised, <c>false</c> otherwise.</returns>
    /// <param name="_FileName">_ file name.</param>
    /// <param name="_MagazineId">_ magazine identifier.</param>
    /// <param name="_EpisodeId">_ episode identifier.</param>
    public static bool IsExist( string _FileName, int _MagazineId = -1, int _EpisodeId = -1 ) {
        // Uses the default 15-day expiry, so this check can delete the file.
        return isCacheFile( EncodePath( _FileName, _MagazineId, _EpisodeId ) );
    }
}
