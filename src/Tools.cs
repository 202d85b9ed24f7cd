/*
 * Static helpers for the game: display formatting for counts and times, angle and tile-rotation
 * math, pixel-level texture work, integrity hashes, zip access for level archives, a binary
 * encoding for editor settings and an encrypted XML info record. Archives are written by opening a
 * stream with GetZipStream, adding entries with WriteToZip and finishing with CloseZipStream, and
 * ReadFromZip pulls single entries back through ReadStreamToEnd. Settings are written by GetBytes
 * as a key byte plus a payload and read back by GetSetting, which must be given the same color
 * version. ConstructInfoFile and GetInfoFile are a pair built on EncryptBytes and DecryptBytes,
 * which share the key derivation and the IV-first layout.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using P31RestKit;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Xml;
using Debug = UnityEngine.Debug;

public class Tools
{
    private static Dictionary<string, int> ov;

    /// <summary>
    /// Triggers the handheld's vibration, but only while the Config.VIBRATION flag is on; otherwise
    /// the call does nothing.
    /// </summary>
    public static void Vibrate()
	{
		if (Config.VIBRATION)
        {
			Handheld.Vibrate();
		}
	}

	/// <summary>
	/// Shortens a count to at most two decimals with a k or m suffix. Negative counts fall into the
	/// first branch and are printed as they are.
	/// </summary>
	public static string GetFormattedCount(int count)
	{
		StringBuilder sb = new StringBuilder();
		if (count < 1000)
		{
			sb.Append(count);
		}
		//count is bigger than or equal to 1k, however smaller than 1 million
		else if (count < 1000000)
		{
			// Scales to hundredths of a thousand before rounding, so two decimals survive: 1234
			// gives RoundToInt(123.4) = 123, printed as 1.23k. StringBuilder.Append(float) uses
			// the current culture, so the decimal separator can be a comma.
			count = Mathf.RoundToInt(100f * count / 1000);
			sb.Append(count/100f);
			sb.Append('k');
		}
		//count is bigger than or equal to 1mil, however smaller than 1 billion
		else
		{
			// Same rounding in millions: 1,500,000 gives 150 and prints 1.5m. There is no larger
			// suffix, so 2,000,000,000 gives 200000 and prints 2000m.
			count = Mathf.RoundToInt(100f * count / 1000000);
			sb.Append(count/ 100f);
			sb.Append('m');
		}

		return sb.ToString();
	}

	/// <summary>
	/// Formats seconds as hh:mm:ss. TimeSpan.Hours is only the hours part of the span, so whole
	/// days are not shown.
	/// </summary>
	public static string GetFormattedTimeInHours(float time)
	{
		StringBuilder sb = new StringBuilder();
		TimeSpan ts = TimeSpan.FromSeconds(time);
		// Only the hours field may grow past two digits, because it passes expandIfLonger; minutes
		// and seconds are always below 60 and fit in two digits.
		sb.Append(getFormatedDigits(ts.Hours, 2, true) + ':');
		sb.Append(getFormatedDigits(ts.Minutes, 2) + ':');
		sb.Append(getFormatedDigits(ts.Seconds, 2));
		return sb.ToString();
	}

	/// <summary>
	/// Formats seconds as mm:ss:mmm, with milliseconds padded to three digits. TimeSpan.Minutes is
	/// only the minutes part, so whole hours are not shown.
	/// </summary>
	public static string GetFormattedTimeInMinutes(double time)
	{
		StringBuilder sb = new StringBuilder();
		TimeSpan ts = TimeSpan.FromSeconds(time);
		sb.Append(getFormatedDigits(ts.Minutes, 2) + ':');
		sb.Append(getFormatedDigits(ts.Seconds, 2) + ':');
		sb.Append(getFormatedDigits(ts.Milliseconds, 3));
		return sb.ToString();
	}

	/// <summary>
	/// Left-pads the decimal form of time with zeros to exactly numDigits characters. For example,
	/// 5 with 2 digits gives "05" and 7 with 3 digits gives "007".
	/// </summary>
	private static string getFormatedDigits(int time, int numDigits, bool expandIfLonger = false)
	{
        char[] chars = new char[numDigits];
        string digits = time.ToString();
        int difference = numDigits - digits.Length;
        if (difference == 0)
            return digits;
        // A value longer than numDigits is returned whole only when expandIfLonger is set.
        // Otherwise difference is clamped to 0 and the loop copies only the first numDigits
        // characters, so 123 with 2 digits becomes "12".
        if (difference < 0 && expandIfLonger) return digits;
        difference = difference < 0 ? 0 : difference;
        for (int i = 0; i < numDigits; i++)
        {
            if (i<difference)
                chars[i] = '0';
            else
                chars[i] = digits[i - difference];
        }
		

		return new string(chars);
	}
	
	public static double MilliSecondsFromStopwatch(Stopwatch sw)
	{
		// ElapsedTicks counts in Stopwatch ticks, not TimeSpan ticks, so it is divided by
		// Stopwatch.Frequency (ticks per second) and scaled by 1000 to get milliseconds.
		return (1000.0 * sw.ElapsedTicks) / Stopwatch.Frequency; 
	}

	/// <summary>
	/// Removes every character that Path.GetInvalidFileNameChars reports for the current platform,
	/// so the same input can give different results on different operating systems.
	/// </summary>
	public static string StripInvalidChars(string text)
	{
		foreach (char c in Path.GetInvalidFileNameChars())
		{
			text = text.Replace(c.ToString(), string.Empty);
		}

		return text;
	}
	
	public static string GetCulturizedDateTime(DateTime dt)
	{
		return dt.ToString(CultureInfo.CurrentCulture);
	}

    /// <summary>
    /// The pattern accepts word characters, hyphens and dots before the @. The domain is either
    /// dotted labels or a bracketed set of three IPv4 octets, and it ends in a 2–4 letter or 1–3
    /// digit part with an optional closing bracket. Regex.IsMatch throws on a null input.
    /// </summary>
    public static bool IsValidEmail(string strIn)
    {
        // Return true if strIn is in valid e-mail format.
        return Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
    }
    /// <summary>
    /// Maps the tile's ROTATION setting to degrees: TOP 0, LEFT 90, BOTTOM 180, RIGHT 270. Any
    /// other value leaves the result at 0.
    /// </summary>
    public static float GetAngleFromRotation(Tile ti)
    {
        float ret = 0;
        switch (ti.GetSetting<ERotation>(EEditorSettings.ROTATION))
        {
            case ERotation.TOP:
                ret = 0; //0
                break;
            case ERotation.RIGHT:
                ret = 270;
                break;
            case ERotation.LEFT:
                ret = 90; //90
                break;
            case ERotation.BOTTOM:
                ret = 180; //180
                break;

        }
        return ret;
    }

    /// <summary>
    /// Returns the direction from pos1 to pos2 as an angle from +x in the range [0, 360), measured
    /// counterclockwise.
    /// </summary>
    public static float Angle360(Vector2 pos1, Vector2 pos2)
    {
        Vector2 difference = pos2 - pos1;
        Vector2 xAxis = new Vector2(1,0);
        // Vector2.Angle is unsigned (0–180), so the cross product is what separates the lower
        // half-plane from the upper one.
        float angle = Vector2.Angle(difference, xAxis);
        // Both vectors are widened to Vector3 with z = 0, so the cross's z equals -difference.y.
        // For a difference of (0,-1), Angle gives 90, z is 1 and the result is 270; for (0,1) it
        // stays 90.
        if (Vector3.Cross(difference, xAxis).z > 0) //clockwise
        {
            angle = 360 - angle;
        }
        return angle;
    }

    /// <summary>
    /// Shortest angular distance between two headings in degrees. From 350 to 10, the raw
    /// difference of 340 folds to 20.
    /// </summary>
    public static float AngleBetween(float from, float to)
    {
        float difference = Mathf.Abs(from - to);
        if (difference > 180)
        {
            difference = 360 - difference;
        }
        return difference;
    }

    /// <summary>
    /// Resizes by averaging blocks of source pixels into each target pixel. When the size already
    /// matches, the same texture instance is returned rather than a new one.
    /// </summary>
    public static Texture2D RescaleTexture(Texture2D txToScale, int targetWidth, int targetHeight, bool mipmaps = false)
    {
        if (targetWidth == txToScale.width && targetHeight == txToScale.height)
            return txToScale;
        Texture2D ret = new Texture2D(targetWidth, targetHeight, txToScale.format, mipmaps);

        // The block size is the whole-number scale factor, at least 1. Shrinking 256 to 64 samples
        // a 4x4 block for each target pixel, while enlarging samples a single source pixel each
        // time.
        int posXStep = Mathf.Max(1, Mathf.FloorToInt((float)txToScale.width / targetWidth));
        int posYStep = Mathf.Max(1, Mathf.FloorToInt((float)txToScale.height / targetHeight));
        
        for (int x = 0; x < targetWidth; x++)
        {
            for (int y = 0; y < targetHeight; y++)
            {
                Vector4 avg = Vector4.zero;
                // The block origin is the target coordinate scaled back into source space with
                // integer division.
                Color[] arr = txToScale.GetPixels(x*txToScale.width/targetWidth, y*txToScale.height/targetHeight, posXStep, posYStep);
                foreach(Color raw in arr)
                {
                    if (raw.a == 0) // ne uzimat u obzir prozirne piksele
                        continue;
                    avg += (Vector4)raw;
                }
                avg /= arr.Length;
                ret.SetPixel(x, y, avg);
            }
        }
        // Apply uploads the SetPixel changes; without it the texture keeps its initial contents on
        // the GPU.
        ret.Apply();
        return ret;
    }

    /// <summary>
    /// Returns the input array unchanged; the size parameters are not used.
    /// </summary>
    public static Color32[] RescaleTexture(Color32[] txToScale, int targetWidth, int targetHeight, int initWidth = -1, int initHeight = -1)
    {
        return txToScale;
    }

    /// <summary>
    /// Blurs gray image by converting alpha
    /// </summary>
    public static byte[] BlurAlphaLinear(byte[] image, int imagewidth, int blurWidth, float strength)
    {
        // Treats image as one byte per pixel in row-major order, with the height derived from the
        // length. The result is a new array, so the input is never modified.
        byte[] newAlpha = new byte[image.Length];

        float bWidth = blurWidth;
        // Divisor covering the full square window, including taps that fall outside the image and
        // contribute 0, so pixels near the border come out darker.
        int blurKernelSize = (blurWidth * 2 + 1) * (blurWidth * 2 + 1);
        int imageheight = image.Length / imagewidth;

        for (int imgindex = 0; imgindex < image.Length; imgindex++)
        {
            int x_center = imgindex % imagewidth;
            int y_center = imgindex / imagewidth;
            int i, j, iteratedIndex, avg = 0;

            for (i = -blurWidth; i <= blurWidth; i++)
            {
                for (j = -blurWidth; j <= blurWidth; j++)
                {
                    //edge case
                    if (x_center + i < 0 || x_center + i >= imagewidth || y_center + j < 0 || y_center + j >= imageheight)
                    {
                        avg += 0;
                        continue;
                    }

                    iteratedIndex = (y_center + j) * imagewidth + (x_center + i);

                    // The weight falls linearly from 1 at the centre to 0 on the outer ring of the
                    // window. With blurWidth 1, only the centre tap counts, and the pixel becomes
                    // min(strength * value, 255) / 9.
                    avg += (byte)Math.Min((1 - Math.Max(Math.Abs(i), Math.Abs(j)) / bWidth) * strength * image[iteratedIndex], 255);

                }
            }

            newAlpha[imgindex] = (byte)((avg/blurKernelSize));

        }
        return newAlpha;
    }

    /// <summary>
    /// Produces a new alpha channel. Any pixel that is partly transparent and touches a fully
    /// transparent neighbour is made fully transparent, which removes fringe left around cut-outs.
    /// Fully opaque pixels keep 255.
    /// </summary>
    public static byte[] FilterCompressionArtifacts(Color[] img, int imageWidth, int imageHeight, bool diagonal)
    {
        int arrLen = img.Length;

        byte[] newAlpha = new byte[arrLen];

        for (int index = 0; index < arrLen; index++)
        {
            Color32 clr = (Color32)img[index];
            // The threshold uses the 0–255 value from Color32, while the neighbour tests below
            // compare the float alpha with exactly 0.
            if (clr.a < 255)
            {
                int x_pos = 0, y_pos = 0;
                Tools.OneDToTwoD(index, imageWidth, out x_pos, out y_pos);

                // Checks the four edge neighbours, and the four corners as well when diagonal is
                // set, with bounds tests first so border pixels never index outside the array.
                // Neighbours are read from img, not from newAlpha, so a cleared pixel does not
                // spread further in the same pass.
                if (
                    ((x_pos > 0) && (img[Tools.TwoDToOneD(x_pos - 1, y_pos, imageWidth)].a == 0)) ||
                    ((x_pos < (imageWidth - 1)) && (img[Tools.TwoDToOneD(x_pos + 1, y_pos, imageWidth)].a == 0)) ||
                    ((y_pos > 0) && (img[Tools.TwoDToOneD(x_pos, y_pos - 1, imageWidth)].a == 0)) ||
                    ((y_pos < (imageHeight - 1)) && (img[Tools.TwoDToOneD(x_pos, y_pos + 1, imageWidth)].a == 0)) ||
                    (diagonal && ((x_pos > 0) && (y_pos > 0) && (img[Tools.TwoDToOneD(x_pos - 1, y_pos - 1, imageWidth)].a == 0))) ||
                    (diagonal && ((x_pos > 0) && (y_pos < (imageHeight - 1)) && (img[Tools.TwoDToOneD(x_pos - 1, y_pos + 1, imageWidth)].a == 0))) ||
                    (diagonal && ((x_pos < (imageWidth - 1)) && (y_pos > 0) && (img[Tools.TwoDToOneD(x_pos + 1, y_pos - 1, imageWidth)].a == 0))) ||
                    (diagonal && ((x_pos < (imageWidth - 1)) && (y_pos < (imageHeight - 1)) && (img[Tools.TwoDToOneD(x_pos + 1, y_pos + 1, imageWidth)].a == 0)))
                    )
                {
                    clr.a = 0;
                }
            }
            newAlpha[index] = clr.a;
        }
        return newAlpha;
    }

    /// <summary>
    /// Row-major index: (x, y) = (3, 2) in an image 10 wide maps to 23. OneDToTwoD below is its
    /// inverse.
    /// </summary>
    public static int TwoDToOneD(int x, int y, int imagewidth)
    {
        return y * imagewidth + x;
    }

    public static void OneDToTwoD(int ind, int imagewidth, out int x, out int y)
    {
        x = ind % imagewidth;
        y = ind / imagewidth;
    }

    public static byte[] GetHashedBytes(byte[] fromThis)
    {
        string hash;
        return GetHashedBytes(fromThis, out hash);
    }

    /// <summary>
    /// Returns the data followed by a 16-byte MD5 digest. The digest is taken over the data plus a
    /// copy of its own first 16 bytes, so the input must be at least 16 bytes long or BlockCopy
    /// throws. strHash receives the same digest as 32 lowercase hex characters.
    /// </summary>
    public static byte[] GetHashedBytes(byte[] fromThis, out string strHash)
    {
        byte[] ret = new byte[fromThis.Length + 16];
        Buffer.BlockCopy(fromThis, 0, ret, 0, fromThis.Length);
        // Temporarily fills the trailing 16 bytes with the data's first 16 bytes. GetHash and
        // IsHashOK rebuild exactly this buffer when they check a stored trailer.
        Buffer.BlockCopy(fromThis, 0, ret, fromThis.Length, 16);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(ret);
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        strHash = sb.ToString();
        // After hashing, the temporary tail is replaced by the digest itself, which becomes the
        // stored trailer.
        Buffer.BlockCopy(hash, 0, ret, fromThis.Length, 16);
        return ret;
    }

    /// <summary>
    /// Returns the Base64 of the data followed by the Base64 of a SHA-1 digest. The digest covers
    /// that Base64 text plus its own first 28 characters, so the Base64 must be at least 28
    /// characters long, which means an input of at least 19 bytes.
    /// </summary>
    public static string GetHashedBase64(byte[] fromThis)
    {
        string fromThisStr = Convert.ToBase64String(fromThis);
        StringBuilder sb = new StringBuilder();
        sb.Append(fromThisStr);
        sb.Append(fromThisStr.Substring(0, 28));

        byte[] data = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

        SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
        byte[] hash = sha1.ComputeHash(data);
        // A 20-byte SHA-1 digest always encodes to 28 Base64 characters, so a reader can split the
        // result 28 characters from the end.
        string hashStr = Convert.ToBase64String(hash);
        return fromThisStr + hashStr;
    }

    /// <summary>
    /// Computes the same lowercase hex MD5 as GetHashedBytes. With hashInFile false, fromThis is
    /// the bare data. With hashInFile true, fromThis already ends in a 16-byte trailer, which is
    /// overwritten in the copy by the data's first 16 bytes before hashing.
    /// </summary>
    public static string GetHash(byte[] fromThis, bool hashInFile)
    {
        byte[] ret = null;

        //hash in mem
        if (!hashInFile)
        {
            ret = new byte[fromThis.Length + 16];
            Buffer.BlockCopy(fromThis, 0, ret, 0, fromThis.Length);
            Buffer.BlockCopy(fromThis, 0, ret, fromThis.Length, 16);
        }
        else //hash in file
        {
            ret = new byte[fromThis.Length];
            Buffer.BlockCopy(fromThis, 0, ret, 0, fromThis.Length - 16);
            Buffer.BlockCopy(fromThis, 0, ret, fromThis.Length - 16, 16);

        }
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(ret);
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Rebuilds the hashed buffer by replacing the stored 16-byte trailer with the data's first 16
    /// bytes, hashes it, and compares the result with the trailer. It returns true only for arrays
    /// produced by GetHashedBytes whose data part is unchanged.
    /// </summary>
    public static bool IsHashOK(byte[] fromThis)
    {
        byte[] ret = new byte[fromThis.Length];
        Buffer.BlockCopy(fromThis, 0, ret, 0, fromThis.Length - 16);
        Buffer.BlockCopy(fromThis, 0, ret, fromThis.Length - 16, 16);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(ret);
        byte[] fileHash = new byte[16];
        Buffer.BlockCopy(fromThis, fromThis.Length - 16, fileHash, 0, 16);

        StringBuilder sb = new StringBuilder();
        string fileHashText;
        foreach (byte b in fileHash)
        {
            sb.Append(b.ToString("x2"));
        }
        fileHashText = sb.ToString();
        sb = new StringBuilder();
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        return fileHashText == sb.ToString();	//check if both are equal
    }

    /// <summary>
    /// Drops the 16-byte trailer by swapping the caller's reference for a shorter copy, so other
    /// references to the old array still see the trailer.
    /// </summary>
    public static void RemoveHash(ref byte[] fromThis)
    {
        byte[] ret = new byte[fromThis.Length - 16];
        Buffer.BlockCopy(fromThis, 0, ret, 0, fromThis.Length - 16);
        fromThis = ret;
        Debug.Log("Removed hash - new length: " + fromThis.Length);
    }

    /// <summary>
    /// Builds a lowercase hex MD5 over the first half of trackHash, the track, the time, the
    /// current player's id and the second half of trackHash. An odd-length hash puts the extra
    /// character in the second half: "abcde" wraps the rest as "ab" … "cde".
    /// </summary>
    public static string ComputeTimeHash(string track, string time, string trackHash)
    {
        int playerId = IdentityHandler.PlayerId;
        StringBuilder sb = new StringBuilder();
        sb.Append(trackHash.Substring(0, trackHash.Length / 2 ));
        sb.Append(track);
        sb.Append(time);
        sb.Append(playerId);
        sb.Append(trackHash.Substring(trackHash.Length / 2 ));
        string hash = sb.ToString();

        // ASCII encoding turns any non-ASCII character into '?', so such strings hash like their
        // '?' versions.
        byte[] data = Encoding.ASCII.GetBytes(hash);

        MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5Hash.ComputeHash(data);

        return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
    }

    //Overwrites 
    public static void OverwriteInZip(string filepath, string name, byte[] bytes)
    {
        // Each ReadFromZip call reopens the archive. Entries that are missing come back as null,
        // so the archive is rebuilt from whatever exists before the file is deleted.
        byte[] levelData = ReadFromZip(filepath, "level");
        byte[] gold = ReadFromZip(filepath, "gold.ghost");
        byte[] silver = ReadFromZip(filepath, "silver.ghost");
        byte[] bronze = ReadFromZip(filepath, "bronze.ghost");
        byte[] others = ReadFromZip(filepath, "my.ghost");
        byte[] info = ReadFromZip(filepath, "info");
        byte[] thumb = ReadFromZip(filepath, "thumb.png");

        //delete old 
        File.Delete(filepath);
        // Replaces only the entry matching name. For any other name, including "other.ghost", the
        // archive is rewritten with its old contents.
        switch (name)
        {
            case "level":
                levelData = bytes;
                break;
            case "my.ghost":
                others = bytes;
                break;
            case "gold.ghost":
                gold = bytes;
                break;
            case "silver.ghost":
                silver = bytes;
                break;
            case "bronze.ghost":
                bronze = bytes;
                break;
            case "other.ghost":
                break;
            case "info":
                info = bytes;
                break;
            case "thumb.png":
                thumb = bytes;
                break;
        }

        // The archive is rebuilt in a fixed entry order. Only "level" is written even when it is
        // null; the other entries are left out when they are missing.
        ZipOutputStream zipStream = GetZipStream(filepath);
        
        //write to zip
        WriteToZip(ref zipStream, "level", levelData);
        if (thumb != null)
            WriteToZip(ref zipStream, "thumb.png", thumb);
        //info
        if (info != null)
            WriteToZip(ref zipStream, "info", info);
        if (others != null)
            WriteToZip(ref zipStream, "my.ghost", others);
        if (bronze != null)
            WriteToZip(ref zipStream, "bronze.ghost", bronze);
        if (silver != null)
            WriteToZip(ref zipStream, "silver.ghost", silver);
        if (gold != null)
            WriteToZip(ref zipStream, "gold.ghost", gold);

        CloseZipStream(ref zipStream);
    }

    /// <summary>
    /// FileMode.Create creates the file or truncates an existing one. Compression level 9 is the
    /// highest, and the returned stream must be finished with CloseZipStream.
    /// </summary>
    public static ZipOutputStream GetZipStream(string filepath, string password = "")
    {
        FileStream fileStream = File.Open(filepath, FileMode.Create);
        ZipOutputStream zipStream = new ZipOutputStream(fileStream);
        zipStream.SetLevel(9);
        zipStream.Password = password; //setting default password for all zips
        return zipStream;
    }

    public static void CloseZipStream(ref ZipOutputStream zipStream)
    {
        // Setting IsStreamOwner makes Close also close the FileStream opened in GetZipStream,
        // which releases the file handle.
        zipStream.IsStreamOwner = true;
        zipStream.Close();
    }

    /// <summary>
    /// Writes one entry stamped with the current local time. A null array is written as an empty
    /// entry because the count becomes 0.
    /// </summary>
    public static void WriteToZip(ref ZipOutputStream zipStream, string name, ref byte[] bytes)
    {
        ZipEntry entry = new ZipEntry(name);
        entry.DateTime = DateTime.Now;
        zipStream.PutNextEntry(entry);
        zipStream.Write(bytes, 0, bytes == null ? 0 : bytes.Length);
        zipStream.CloseEntry();
    }
    public static void WriteToZip(ref ZipOutputStream zipStream, string name, byte[] bytes)
    {
        ZipEntry entry = new ZipEntry(name);
        entry.DateTime = DateTime.Now;
        zipStream.PutNextEntry(entry);
        zipStream.Write(bytes, 0, bytes == null ? 0 : bytes.Length);
        zipStream.CloseEntry();
    }

    /// <summary>
    /// Returns one entry's bytes from an archive on disk, or null when the file or the entry is
    /// absent.
    /// </summary>
    public static byte[] ReadFromZip(string path, string name)
    {
        if (!File.Exists(path))
        {
            Debug.LogWarning("Loading: File not found! " + path);
            return null;
        }
        ZipFile zipFile = null;
        try
        {
            FileStream file = File.OpenRead(path);
            zipFile = new ZipFile(file);
            ZipEntry entry = zipFile.GetEntry(name);

            //if we won't find entry in a file. we need to close streams and return null array
            if (entry == null)
            {
                // The entry-missing path closes the archive itself; the finally block then runs
                // Close a second time on the same ZipFile.
                file.Close();
                zipFile.IsStreamOwner = true;
                zipFile.Close();
                return null;
            }

            Stream data = zipFile.GetInputStream(entry);
            // The entry is fully read into memory here, before the finally block closes the
            // archive its stream depends on.
            return ReadStreamToEnd(data);
        }

        finally
        {
            // zipFile is still null only when opening the file or parsing the archive failed. The
            // warning is logged and the exception still propagates, since there is no catch.
            if (zipFile == null)
            {
                Debug.LogWarning("Loading: File corrupt! " + path + ": " + name);
            }
            if (zipFile != null)
            {
                zipFile.IsStreamOwner = true;
                zipFile.Close();
            }
        }
    }

    /// <summary>
    /// In-memory variant used for archives already loaded as bytes. Failures to parse are logged in
    /// the finally block and then propagate.
    /// </summary>
    public static byte[] ReadFromZip(byte[] bytes, string name)
    {
        ZipFile zipFile = null;
        try
        {
            using (MemoryStream memStream = new MemoryStream(bytes))
            {
                zipFile = new ZipFile(memStream);
                ZipEntry entry = zipFile.GetEntry(name);
                Stream data = zipFile.GetInputStream(entry);
                return ReadStreamToEnd(data);
            }
        }
        finally
        {
            if (zipFile == null)
            {
                Debug.LogWarning("Loading: Offical error in " + name);
            }
            if (zipFile != null)
            {
                zipFile.IsStreamOwner = true;
                zipFile.Close();
            }
        }
    }

    /// <summary>
    /// Reads from position 0 to the end of the stream, growing the buffer as needed, and returns an
    /// array of exactly the bytes read. On any exception it logs the error and returns null.
    /// </summary>
    public static byte[] ReadStreamToEnd(Stream stream)
    {
        long originalPosition = 0;
        try
        {
            if (stream.CanSeek)
            {

                originalPosition = stream.Position;
                // Seekable streams are rewound first, so bytes before the current position are
                // included as well.
                stream.Position = 0;
            }

            byte[] readBuffer = new byte[4096]; //size used in microsoft api

            int totalBytesRead = 0;
            int bytesRead;

            while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
            {
                totalBytesRead += bytesRead;

                // When the buffer is full, one extra byte is probed. For a 5000-byte stream, 4096
                // bytes fill the buffer, the probe finds more, the buffer doubles to 8192 with
                // 4097 bytes stored, and the remaining 903 bytes follow.
                if (totalBytesRead == readBuffer.Length)
                {
                    int nextByte = stream.ReadByte();
                    if (nextByte != -1)
                    {
                        //resize buffer
                        byte[] temp = new byte[readBuffer.Length * 2];
                        Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                        Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                        readBuffer = temp;
                        totalBytesRead++;
                    }
                }
            }

            byte[] buffer = readBuffer;
            // Trims to the exact length. A stream of exactly 4096 bytes fails the probe and is
            // returned in the original buffer without a copy.
            if (readBuffer.Length != totalBytesRead)
            {
                buffer = new byte[totalBytesRead];
                Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
            }
            return buffer;
        }
        catch (System.Exception ex)
        {
            Debug.LogError("ReadStream Error: " + ex);
            return null;
        }
    }

    /// <summary>
    /// Format 1 stores four floats (16 bytes, in BitConverter's machine byte order). Format 2 and
    /// above stores four 0–255 bytes, and -1 selects format 2. Version 0 or values below -1 produce
    /// an empty array.
    /// </summary>
    public static byte[] GetBytes(Color col, int version = -1)
    {
        if (version == -1)
            version = 2;

        List<byte> bytes = new List<byte>();

        if (version == 1)
        {
            bytes.AddRange(BitConverter.GetBytes(col.r));
            bytes.AddRange(BitConverter.GetBytes(col.g));
            bytes.AddRange(BitConverter.GetBytes(col.b));
            bytes.AddRange(BitConverter.GetBytes(col.a));
        }
        else if (version >= 2)
        {
            // Converting to Color32 quantizes each channel to 0–255, so a format-2 round trip can
            // change colors slightly.
            Color32 col2 = (Color32)col;
            bytes.Add(col2.r);
            bytes.Add(col2.g);
            bytes.Add(col2.b);
            bytes.Add(col2.a);
        }
        return bytes.ToArray();
    }

    /// <summary>
    /// Writes a 4-byte Int32 length prefix followed by the ASCII bytes: "abc" becomes 4 + 3 = 7
    /// bytes. Non-ASCII characters are stored as '?'.
    /// </summary>
    public static byte[] GetBytes(string text) //3 + (5 take lenght) = 8 bytes
    {
        List<byte> bytes = new List<byte>();

        byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(text);
        bytes.AddRange(BitConverter.GetBytes(textBytes.Length));
        bytes.AddRange(textBytes);
        return bytes.ToArray();
    }

    /// <summary>
    /// Writes one editor setting as its key byte followed by a payload whose size depends on the
    /// key: 4 bytes for colors (format 2), 4 for INT_FIELD, 1 for ROTATION and CHECKBOX, and 4 +
    /// length for TEXT. Other keys produce the key byte alone. value must box exactly the type each
    /// case unboxes, or the cast throws.
    /// </summary>
    public static byte[] GetBytes(EEditorSettings settings, object value)
    {
        List<byte> bytes = new List<byte>();
        bytes.Add((byte)settings);
        switch (settings)
        {
            case EEditorSettings.COLOR_00:
                bytes.AddRange(GetBytes((Color)value));
                break;

            case EEditorSettings.COLOR_01:
                bytes.AddRange(GetBytes((Color)value));
                break;

            case EEditorSettings.INT_FIELD:
                bytes.AddRange(BitConverter.GetBytes((int)value));
                break;

            case EEditorSettings.ROTATION:
                bytes.Add((byte)value);
                break;

            case EEditorSettings.CHECKBOX:
                bytes.AddRange(BitConverter.GetBytes((bool)value));
                break;

            case EEditorSettings.TEXT:
                bytes.AddRange(GetBytes((string)value));
                break;
        }

        return bytes.ToArray();
    }

    /// <summary>
    /// Reads a color written by GetBytes(Color). length reports how many bytes were used (16 for
    /// format 1 or lower, 4 for format 2 or higher), so the caller can step to the next field.
    /// </summary>
    public static Color GetColor(ref byte[] bytes, int startIndex, out int length, int version = -1)
    {
        if (version == -1)
            version = 2;
        Color c = Color.clear;
        length = 0;
        if (version <= 1)
        {
            c.r = BitConverter.ToSingle(bytes, startIndex);//c^r
            c.g = BitConverter.ToSingle(bytes, startIndex + 4);//c^g
            c.b = BitConverter.ToSingle(bytes, startIndex + 8);//c^b
            c.a = BitConverter.ToSingle(bytes, startIndex + 12);//c^a
            length = 16;
        }
        else if (version >= 2)
        {
            // A Color32 converts implicitly to Color, with each byte divided by 255.
            c = new Color32(bytes[startIndex], bytes[startIndex + 1], bytes[startIndex + 2], bytes[startIndex + 3]);
            length = 4;
        }
        return c;
    }

    /// <summary>
    /// Reads a string written by GetBytes(string). length includes the 4-byte prefix, so "abc"
    /// reports 7.
    /// </summary>
    public static string GetString(ref byte[] bytes, int startIndex, out int length)
    {
        string ret = string.Empty;
        length = 0;

        int textLength = BitConverter.ToInt32(bytes, startIndex);
        length = length + 4;
        ret = new string(System.Text.Encoding.ASCII.GetChars(bytes, startIndex + length, textLength));
        length = length + textLength;
        return ret;
    }

    /// <summary>
    /// Reads one setting written by GetBytes(settings, value) starting at its key byte. The
    /// reported length includes that byte, so TEXT "abc" reports 1 + 4 + 3 = 8, and an unknown key
    /// yields a null value with length 1. version must match the format the colors were written
    /// with.
    /// </summary>
    public static void GetSetting(ref byte[] bytes, int startIndex, out int length, out EEditorSettings key, out object value, int version = -1)
    {
        if (version == -1)
            version = 2;
        int add = 0;
        length = 0;
        key = (EEditorSettings)bytes[startIndex];
        add++;
        // startIndex is advanced past the key byte so the payload readers below start at the
        // payload.
        startIndex += add;

        value = null;
        switch (key)
        {
            case EEditorSettings.COLOR_00:
                value = GetColor(ref bytes, startIndex, out length, version);
                break;
            case EEditorSettings.COLOR_01:
                value = GetColor(ref bytes, startIndex, out length, version);
                break;
            case EEditorSettings.INT_FIELD:
                value = BitConverter.ToInt32(bytes, startIndex);
                length = 4;
                break;
            case EEditorSettings.ROTATION:
                value = (ERotation)bytes[startIndex];
                length = 1;
                break;
            case EEditorSettings.CHECKBOX:
                value = BitConverter.ToBoolean(bytes, startIndex);
                length = 1;
                break;
            case EEditorSettings.TEXT:
                value = GetString(ref bytes, startIndex, out length);
                break;
        }
        // Adds the key byte back onto the payload length reported by the branch that ran.
        length = length + add;
    }


    /// <summary>
    /// Decrypts and parses an info record made by ConstructInfoFile. It returns null when the XML
    /// does not parse or when name or trackHash has no text; other missing fields get defaults.
    /// Decryption runs outside the try, so its exceptions reach the caller.
    /// </summary>
    public static LevelInfo GetInfoFile(ref byte[] bytes)
    {
        byte[] data = DecryptBytes(bytes);
        string str = Encoding.UTF8.GetString(data);

        //deserialize encrypted bytes.
        XmlDocument document = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the text are not fetched.
        document.XmlResolver = null;
        try
        {
            document.LoadXml(str);
            //load attributes
            XmlNode id_node = document.SelectSingleNode("//id/text()");
            // The //tag/text() queries match the element anywhere in the document. An element that
            // exists but is empty has no text node, so it counts as missing: an empty name makes
            // the whole result null.
            XmlNode name_node = document.SelectSingleNode("//name/text()");
            XmlNode author_node = document.SelectSingleNode("//author/text()");
            XmlNode authorName_node = document.SelectSingleNode("//authorName/text()");
            XmlNode editFlag_node = document.SelectSingleNode("//editFlag/text()");
            XmlNode laps_node = document.SelectSingleNode("//laps/text()");
            XmlNode cps_node = document.SelectSingleNode("//cps/text()");
            XmlNode version_node = document.SelectSingleNode("//version/text()");
            XmlNode uploadTime_node = document.SelectSingleNode("//time/text()");
            XmlNode authorTime_node = document.SelectSingleNode("//authorTime/text()");
            XmlNode hash_node = document.SelectSingleNode("//trackHash/text()");

            if (hash_node == null || name_node == null)
                return null;

            //if node is not found default value is set for it

            return new LevelInfo()
            {
                Id = id_node != null ? id_node.Value : "0",
                Name = name_node.Value,
                Author = author_node != null ? author_node.Value : "1",
                AuthorName = authorName_node != null ? authorName_node.Value : "Orbit Studio",
                EditFlag = editFlag_node != null ? editFlag_node.Value : "0",
                Laps = laps_node != null ? laps_node.Value : "0",
                Checkpoints = cps_node != null ? cps_node.Value : "0",
                Version = version_node != null ? version_node.Value : "1",
                UploadTime = uploadTime_node != null ? uploadTime_node.Value : "2013-01-01 00:00:00",
                AuthorTime = authorTime_node != null ? authorTime_node.Value : "0",
                Hash = hash_node.Value,
            };
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex);
            return null;
        }
    }

    /// <summary>
    /// Writes the LevelInfo fields as child elements of a single info element, using the names
    /// GetInfoFile looks up, with UploadTime under time and Hash under trackHash. The XML text is
    /// UTF-8 encoded and then encrypted.
    /// </summary>
    public static byte[] ConstructInfoFile(LevelInfo li)
    {
        XmlDocument document = new XmlDocument();
        //create element
        XmlNode levelinfo_node = document.AppendChild(document.CreateElement("info"));
        XmlElement id_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("id"));
        XmlElement name_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("name"));
        XmlElement author_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("author"));
        XmlElement authorName_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("authorName"));
        XmlElement editFlag_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("editFlag"));
        XmlElement laps_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("laps"));
        XmlElement cps_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("cps"));
        XmlElement version_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("version"));
        XmlElement uploadTime_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("time"));
        XmlElement authorTime_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("authorTime"));
        XmlElement hash_node = (XmlElement)levelinfo_node.AppendChild(document.CreateElement("trackHash"));

        //set values of attributes
        id_node.InnerText = li.Id;
        name_node.InnerText = li.Name;
        author_node.InnerText = li.Author;
        authorName_node.InnerText = li.AuthorName;
        editFlag_node.InnerText = li.EditFlag;
        laps_node.InnerText = li.Laps;
        cps_node.InnerText = li.Checkpoints;
        version_node.InnerText = li.Version;
        uploadTime_node.InnerText = li.UploadTime;
        authorTime_node.InnerText = li.AuthorTime;
        hash_node.InnerText = li.Hash;

        //save data
        return EncryptBytes(System.Text.Encoding.UTF8.GetBytes(document.OuterXml));
    }

    /// <summary>
    /// Encrypts in CBC mode with a fresh random IV on each call and returns the IV followed by the
    /// ciphertext. RijndaelManaged's default 128-bit block makes the IV 16 bytes, and with PKCS7
    /// padding 30 plaintext bytes produce 32 cipher bytes, 48 in total.
    /// </summary>
    internal static byte[] EncryptBytes(byte[] plainBytes)
    {
        //initiate cipher
        RijndaelManaged cipher = new RijndaelManaged();
        cipher.Mode = CipherMode.CBC;
        cipher.GenerateIV();

        //create PasswordDeriveBytes to generate key from password
        PasswordDeriveBytes pdb = new PasswordDeriveBytes(
            "INFO_FILE_PASSWORD_PLACEHOLDER", null);

        //set length of key
        byte[] key = pdb.GetBytes(32);

        //cipher method, create initialized vector for CBC mode, using key
        ICryptoTransform encryptor = cipher.CreateEncryptor(key, cipher.IV);

        //create memStream to process how to save encoded data...
        MemoryStream memStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memStream,
            encryptor,
            CryptoStreamMode.Write);

        //get bytes and save them with encryption
        cryptoStream.Write(plainBytes, 0, plainBytes.Length);

        //write final block and close streams
        cryptoStream.FlushFinalBlock();
        // FlushFinalBlock has already written the padded last block. MemoryStream.ToArray still
        // works after Close, so the order of the closes does not lose data.
        memStream.Close();
        cryptoStream.Close();

        //get array with cipherBytes
        byte[] cipherBytes = memStream.ToArray();

        byte[] ret = new byte[cipher.IV.Length + cipherBytes.Length];
        Buffer.BlockCopy(cipher.IV, 0, ret, 0, cipher.IV.Length);
        Buffer.BlockCopy(cipherBytes, 0, ret, cipher.IV.Length, cipherBytes.Length);

        return ret;
    }

    /// <summary>
    /// Reverses EncryptBytes: the first 16 bytes are the IV and the rest is the ciphertext. Input
    /// shorter than 16 bytes makes the array size negative and throws. A wrong key or damaged data
    /// usually surfaces as a padding error while reading.
    /// </summary>
    internal static byte[] DecryptBytes(byte[] encryptedBytes)
    {
        /* It's existed in the first 16 bytes of the encrypted data */
        byte[] initVect = new byte[16];
        byte[] cipherBytes = new byte[encryptedBytes.Length - 16];
        Buffer.BlockCopy(encryptedBytes, 0, initVect, 0, 16);
        Buffer.BlockCopy(encryptedBytes, 16, cipherBytes, 0, cipherBytes.Length);

        /* Decoding process */

        /* the password should be same you used for encrypted data,*/
        PasswordDeriveBytes pdb = new PasswordDeriveBytes(
            "INFO_FILE_PASSWORD_PLACEHOLDER", null);

        /* convert initial data to key. The first parameter is the same value
           as used when encrypted.
        */
        byte[] key = pdb.GetBytes(32);

        RijndaelManaged cipher = new RijndaelManaged();
        cipher.Mode = CipherMode.CBC;

        /* cipher.CreateDecryptor(byte[] two) 
         * first value is the key (should be same for encryption)
         * second is the grab of beginings of our data. Part where we have stored initial
         * CBC vector.
         */
        ICryptoTransform decryptor = cipher.CreateDecryptor(key, initVect);

        //create memStream to process how to save decoded data...
        MemoryStream memStream = new MemoryStream(cipherBytes);
        
        CryptoStream cryptoStream = new CryptoStream(memStream,
            decryptor,
            CryptoStreamMode.Read);

        // Plaintext is never longer than the ciphertext, so this buffer always has room. The
        // resize below trims it to the count actually read, for example 32 cipher bytes giving 30.
        byte[] plainBytes = new byte[cipherBytes.Length];

        //decode all bytes (a single Read may return fewer), then drop the room the padding took
        int read = 0, n;
        while ((n = cryptoStream.Read(plainBytes, read, plainBytes.Length - read)) > 0) read += n;
        Array.Resize(ref plainBytes, read);
        //close used streams
        memStream.Close();
        cryptoStream.Close();

        return plainBytes;
    }

    /// <summary>
    /// Creates or truncates the file and writes all the bytes. It returns true on success; any
    /// exception is logged and turned into false.
    /// </summary>
    public static bool ByteArrayToFile(string fileName, byte[] bytes)
    {
        try
        {
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
            return true;
        }
        catch (Exception exp)
        {
            Debug.Log("Exception caught in process: " + exp.ToString());
        }
        return false;
    }
}
