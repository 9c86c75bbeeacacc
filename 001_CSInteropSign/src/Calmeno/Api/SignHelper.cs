/*
 * Declares UI and media service contracts along with SignHelper, a DSA helper that makes, loads
 * and saves keys, signs data, and checks serial signatures. SignHelper keeps one key object in the
 * dsa field. CreateKey, ImportKey or GetPrivateKey must run before any signing or checking.
 * Serials are signatures over 20-byte blocks built from an index, written as space-separated hex.
 * CheckSignature parses 40 such bytes and tests indices 0 to 999 in parallel. CheckKeyToServer
 * posts a key, a random number and a volume serial, then checks the hex DER signature that comes
 * back against the loaded key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

namespace Calmeno.Api
{
	public enum ContentType
	{
		Popup,
		Sidebar
	}

	public interface IMarkupResize
	{
		void Show(string msg, bool showCancel, bool noSetOwner);
		void ShowIndeterminate(string msg, bool showCancel, bool noSetOwner);
		void SetProgress(double persent);
		System.Windows.MessageBoxResult ShowMessage(string msg);
		void Close();
		bool IsCanceled { get; set; }
	}

	public interface IServiceEditor
	{
		void ShowServiceEditor(object DataContext);
		void Close();
		void ShowErrorMessage(string ErrorMessage);
	}

	public interface IHtmlEditor
	{
		void ShowHtmlEditor(ContentType ContentType, object DataContext);
	}

	public enum HtmlDesignerEditMode
	{
		Designer,
		Html
	}
	public enum HtmlDesignerColor {
		Black,
		Red,
		Green,
		Blue,
		Yellow,
		Grey
    }

	public interface IOpenFileDialog
	{
		void ShowDialog(Action<Uri> resultHandler);
	}

	public interface IPlayer
	{
		void GoToFrame(uint frame);
		void PerformActiveObjectClick(uint activeObjectID);
		void PerformAvsTransition(string parameters);
	}

	public enum CursorType
	{
		None,
		Arrow,
		Hand,
		// the marking control's cursor images (004 CursorImage)
		Pen,
		Eraser,
		Rectangle,
		Ellipse,
		Polyline,
		Fill,
		EditRect,
		Marking,
		Marker,
		EraserMarker,
		SizeAll,
		SizeNESW,
		SizeNWSE,
		SizeNS,
		SizeEW,
		HandArrow,
		HandMove
	}

	/// <summary>
	/// Работает с курсором мыши
	/// </summary>
	public interface ICursorChanger
	{
		void SetCursor(CursorType cursorType);
	}

	public interface IUriResolver
	{
		void SetBaseUri(Uri baseUri);
		Uri ResolveUri(string path);
		Uri GetFormattedUri(Uri path);
	}

	/// <summary>
	/// Содержит функциональность для открытия файла, в GUI
	/// </summary>
	public interface IOpenFileDialogStream
	{
		FileStream ShowDialog();
		String FileName { get; }
	}
	public interface IBitmapConverter
	{
		int[] ConvertWriteableBitmapToInt32Array(System.Windows.Media.Imaging.WriteableBitmap bitmap);
		System.Windows.Media.Color[] ConvertWriteableBitmapToColorArray(System.Windows.Media.Imaging.WriteableBitmap bitmap);
		void ConvertToWriteableBitmap(int[] pixels, System.Windows.Media.Imaging.WriteableBitmap bitmap);
		System.Windows.Media.Imaging.WriteableBitmap CreateEmpty(int width, int height);
	}
	public interface IVideoFrameCatcher
	{
		System.Windows.Media.Imaging.WriteableBitmap GetImage(int width, int height);
		System.Windows.Media.Imaging.WriteableBitmap GetImage();
	}

	public interface IToggleFullscreen
	{
		void ToggleFullscreen();
	}

	public interface IResourceUri
	{
		Uri GetUri(string assetPath, string assemblyName);
	}

	public interface IMediaElementWrapper
	{
		bool IsTempPositionBegins { get; }
		void BeginTempPosition();
		void SetTempPosition(uint position);
		void EndTempPosition();
	}

	public interface IExternalLinkHandler
	{
		void Navigate(Uri uri);
	}

	public interface IStringMeasurer
	{
		System.Windows.Size MeasureString(string text, double fontSize, System.Windows.Media.FontFamily fontFamily);
	}

	public interface IVideoServiceHelper
	{
		//выполняет работу с любыми видеофайлами, доступными по указанной строке
		void ExecuteAddVideo( object parameter );
		//выполняет конвертацию видео в формат FLV
		void ExecuteConvertVideoToFlv( Uri parameter );

		//проводит конвертацию без проверок FLV
		//возвращает имя созданного файла
		String ConvertToFlv(String fname, String outFname, int bitrate, uint keyFrame, int abitrate, System.Windows.Threading.Dispatcher disp);

		//узнает, требуется ли конвертация видеофайла
		bool IsVideoConversionRequired( Uri fileUri );

		//выполняет удаление видеофрагмента
		void ExecuteDeleteVideoFragment( object parameter );

		//выполняет вырезку видеофрагмента
		void ExecuteClipVideoFragment( object parameter );

		//добавляет аудиофайл
		void ExecuteAddAudioFile( object parameter );
		void AddAudioFile(Uri afile);

		//выполняет вырезку фрагмента
		bool DeleteVideoFragment(String fname, TimeSpan beginTime, TimeSpan endTime);

		//выполняет вырезку фрагмента
		bool ClipVideoFragment(String fname, TimeSpan beginTime, TimeSpan endTime);

		//выполняет объединение видеофайлов
		bool MergeVideoFiles(params String[] args);

		bool CheckExpressionEncoderFunctional();

		System.Windows.Threading.Dispatcher CurrentDispather { get; set; }
	}

	public interface IStatisticsManager  {
		void Send(String data);
	}

	public interface IStreamOpener {
		void OpenStream(Uri uri, Action<Stream> openHandler);
	}

	public class SignHelper {
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		extern static long GetVolumeInformation(
			string PathName,
			StringBuilder VolumeNameBuffer,
			UInt32 VolumeNameSize,
			ref UInt32 VolumeSerialNumber,
			ref UInt32 MaximumComponentLength,
			ref UInt32 FileSystemFlags,
			StringBuilder FileSystemNameBuffer,
			UInt32 FileSystemNameSize);

		/// <summary>
		/// Sets how many serials CreateSerials writes and how many indices CheckSignature tries, so
		/// both sides cover the same range 0 to 999.
		/// </summary>
		private const short MaxSerialCount = 1000;
		/// <summary>
		/// Code page 1251 encoding, used here only for the POST body in CheckKeyToServer.
		/// </summary>
		private static Encoding encoding = Encoding.GetEncoding(1251);
		/// <summary>
		/// Null until CreateKey, ImportKey or GetPrivateKey runs, and every signing, verifying or
		/// export method reads it.
		/// </summary>
		private DSACryptoServiceProvider dsa;

		public void CreateKey() {
			// A new provider made this way holds a freshly generated key pair.
			dsa = new DSACryptoServiceProvider();
			dsa.PersistKeyInCsp = true;
		}

		public void ExportPublicKey(string keyFile)
		{
			// Writes the XML form with only the public parameters, which is enough for verifying
			// but not for signing.
			StreamWriter sw = new StreamWriter(keyFile);
			sw.Write(dsa.ToXmlString(false));
			sw.Close();
		}

		public void ExportPrivateKey(string keyFile)
		{
			// Passing true includes the private parameters, so this file can be used to sign.
			StreamWriter sw = new StreamWriter(keyFile);
			sw.Write(dsa.ToXmlString(true));
			sw.Close();
		}

		public void ImportKey(string keyFile)
		{
			using (StreamReader sr = new StreamReader(keyFile)) {
				ImportKey(sr);
			}
		}

		public void ImportKey(System.IO.StreamReader sr) {
			// Replaces the current key, but a Deformatter already created stays bound to the
			// earlier key object.
			dsa = new DSACryptoServiceProvider();
			string keytxt = sr.ReadToEnd();
			dsa.FromXmlString(keytxt);
			dsa.PersistKeyInCsp = true;
		}

		/// <summary>
		/// Makes a fresh provider the same way CreateKey does; it reads no stored key.
		/// </summary>
		public void GetPrivateKey() {
			dsa = new DSACryptoServiceProvider();			
			dsa.PersistKeyInCsp = true;
		}

		/// <summary>
		/// The bytes are passed to the formatter as the hash value and are not hashed here, so
		/// CreateSerials hands over its 20-byte blocks directly.
		/// </summary>
		public byte[] Sign(byte[] data) {
			DSASignatureFormatter signer = new DSASignatureFormatter(dsa);
			return signer.CreateSignature(data);
		}

		public bool Verify(byte[] data, byte[] signature) {
			DSASignatureDeformatter signer = new DSASignatureDeformatter(dsa);
			return signer.VerifySignature(data, signature);
		}

		DSASignatureDeformatter _deformatter = null;
		/// <summary>
		/// Created on first read from whatever key dsa holds then, and reused by CheckSignature and
		/// CheckSignatureAnyData afterwards.
		/// </summary>
		public DSASignatureDeformatter Deformatter {
			get {
				if (_deformatter == null) {
					_deformatter = new DSASignatureDeformatter(dsa);
				}
				return _deformatter;
			}
		}

		
		public bool CheckSignature(byte[] signature) {
			if (dsa == null) {
				return false;
			}
			// Builds one checker per index 0 to 999, each paired with the same deformatter and
			// signature bytes.
			SignChecker[] checkers = new SignChecker[MaxSerialCount];
			for (short i = 0; i < checkers.Length; i++) {				
				checkers[i] = new SignChecker(Deformatter, i, signature);
			}
			
			// PLINQ Any returns true once any checker succeeds, and the order in which indices are
			// tried is not fixed.
			return checkers.AsParallel().Any(checker => { return checker.Check();  } );
		}

		public bool CheckSignature(String signatureText) {
			// Serial lines end with a trailing space, so 40 bytes split into 40 hex tokens plus an
			// empty one; tokens past the fortieth are ignored.
			var hexSignature = signatureText.Split(' ');
			if (hexSignature.Length < 40) {
				return false;
			}

			byte[] signature = new byte[40];
				try {
				for (int i = 0; i < 40; ++i) {
					// A non-hex token such as "G1" throws, and the exception is logged and turned
					// into false instead of escaping.
					signature[i] = byte.Parse(hexSignature[i], System.Globalization.NumberStyles.HexNumber);
				}
			} catch (Exception ex) {
				Calmeno.Log.BugReporter.Log(ex);
				return false;
			}

			return CheckSignature(signature);
		}

		/// <summary>
		/// Unlike CheckSignature(string), a bad hex token here throws to the caller. Only one
		/// checker is built, with index 0, and it is matched against the given magic string.
		/// </summary>
		public bool CheckSignatureAnyData(string signatureText, string magic) {
			var hexSignature = signatureText.Split(' ');
			if (hexSignature.Length < 40) {
				return false;
			}

			byte[] signature = new byte[40];
			for (int i = 0; i < 40; i++) {
				signature[i] = byte.Parse(hexSignature[i], System.Globalization.NumberStyles.HexNumber);				
			}
			SignChecker checker = new SignChecker(Deformatter, 0, signature);
			return checker.CheckAnyData(magic);
		}

		#region サインの作成
		public void CreateSerials(StreamWriter writer) {
			for (int i = 0; i < MaxSerialCount; i++) {
				byte[] val = new byte[20];
				for (int j = 0; j < 10; j++) {
					// Each block repeats the index as two little-endian bytes ten times. For
					// example, i = 258 (0x0102) gives 02 01 02 01 ... across 20 bytes.
					val[j * 2] = (byte)((i >> 0) & 0xff);
					val[j * 2 + 1] = (byte)((i >> 8) & 0xff);
				}
				byte[] signature = this.Sign(val);				
				// Each byte becomes two upper-case hex digits and a space, e.g. "0A 1F ", which is
				// the format CheckSignature(string) splits.
				var serial = signature.Aggregate("", (string current, byte b) => current + string.Format("{0:X2} ", b));
				writer.WriteLine(serial);
			}
		}

		public String SignAnyData(String val) {
			// Despite the variable name, the text is encoded with code page 1251, not UTF-8.
			var utf8 = Encoding.GetEncoding(1251);
			var data = utf8.GetBytes(val);
			var signature = this.Sign(data);
			var serial = signature.Aggregate("", (string current, byte b) => current + string.Format("{0:X2} ", b));
			return serial;
		}

		public string SignAnyData(string val, int length) {
			// Caps the text at length characters: "abcdef" with length 3 signs "abc", and a length
			// larger than the text signs all of it.
			var count = val.Length;
			if (count > length) count = length;
			return this.SignAnyData(val.Substring(0, count));
		}
		#endregion

		#region Проверка ключа на сервере

		private string GetVolumeSerial(string strDriveLetter) {
			UInt32 serNum = 0;
			UInt32 maxCompLen = 0;
			StringBuilder VolLabel = new StringBuilder(256); // Label
			UInt32 VolFlags = 0;
			StringBuilder FSName = new StringBuilder(256); // File System Name
			// Turns a letter such as "C" into the root path "C:\" that the API expects.
			strDriveLetter += @":\";

			// The API's return value is not checked, so if the call fails serNum stays 0 and the
			// string "0" comes back.
			long ret = GetVolumeInformation(strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serNum, ref maxCompLen, ref VolFlags, FSName, (UInt32)FSName.Capacity);
			return Convert.ToString(serNum);
		}

		public bool CheckKeyToServer( string key, string email )
		{
			var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://license.example/keys/register.php");
			request.ContentType = "application/x-www-form-urlencoded";
			request.Method = "POST";
			request.KeepAlive = true;
			// D5 pads to at least five digits, so 42 becomes "00042" while large values keep all
			// their digits. The same string is later part of the message the reply must sign.
			var magicnumber = CreateMagicNumber().ToString("D5");

			string prokey;
			prokey = string.Empty;

			try {
				prokey = GetVolumeSerial("C");
				// A serial string under three characters, such as "0" from a failed lookup, makes
				// the code try drive D instead.
				if (prokey.Length < 3) {
					prokey = GetVolumeSerial("D");
				}
			} catch (Exception e) {
				Calmeno.Log.BugReporter.Log(e);
				return false;
			}			

			// Key and email are URL-escaped and null becomes empty; the volume serial is decimal
			// digits and is sent as is.
			var xdata = string.Format( "key={0}&magicnumber={1}&username={2}&userinfo={3}", Uri.EscapeDataString( key ?? string.Empty ), magicnumber, Uri.EscapeDataString( email ?? string.Empty ), prokey );
			var buffer = SignHelper.encoding.GetBytes( xdata );
			// ContentLength must be set to the byte count before the request stream is opened.
			request.ContentLength = buffer.Length;

			using ( var reqStream = request.GetRequestStream() )
			{
				reqStream.Write( buffer, 0, buffer.Length );
				reqStream.Close();
			}

			string responseData = string.Empty;

			List<byte> data = new List<byte>();

			int decimalCounter;

			decimalCounter = 1;

			using ( var response = (System.Net.HttpWebResponse)request.GetResponse() )
			{
				using ( var responseStream = new System.IO.StreamReader( response.GetResponseStream() ) )
				{
					responseData = responseStream.ReadToEnd();

					string doublechar = string.Empty;

					foreach ( char s in responseData )
					{
						doublechar = doublechar + s;

						// Every second character closes a pair, so "3014" gives 0x30 and 0x14. An
						// odd last character is dropped, and a non-hex pair throws out of the
						// method.
						if ( decimalCounter % 2 == 0 )
						{
							data.Add( Byte.Parse( doublechar, System.Globalization.NumberStyles.HexNumber ) );
							doublechar = string.Empty;
						}
						decimalCounter++;
					}
				}
			}

			// The reply is DER-encoded, but the deformatter expects the 40-byte r-then-s layout.
			byte[] P1363 = ConvertToP1363Signature( data.ToArray() );
			DSASignatureDeformatter deformatter = new System.Security.Cryptography.DSASignatureDeformatter( dsa );
			
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			// The server must have signed the SHA-1 hash of "RegisterSuccess" followed by the same
			// padded magic number, e.g. "RegisterSuccess00042".
			byte[] buffer2 = encoding.GetBytes( "RegisterSuccess" + magicnumber );
			var shaM = new SHA1Managed();
			var result = shaM.ComputeHash( buffer2 );


			bool verified = deformatter.VerifySignature( result, P1363 );

			if ( verified )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private static uint CreateMagicNumber()
		{
			// Four random bytes read as a uint give any value from 0 to 4294967295.
			byte[] bytes = new byte[4];
			using ( var rng = new RNGCryptoServiceProvider() )
			{
				rng.GetBytes( bytes );
			}
			return BitConverter.ToUInt32( bytes, 0 );
		}

		/// <summary>
		/// Warning: Does not work with ECDSA signatures
		/// </summary>
		/// <param name="ASN1Sig"></param>
		/// <returns></returns>
		private byte[] ConvertToP1363Signature( byte[] ASN1Sig )
		{
			// The parser is stepped into the outer sequence and then read twice, first for r and
			// then for s.
			CSInteropSign.AsnParser asn = new CSInteropSign.AsnParser( ASN1Sig );
			asn.NextSequence();
			byte[] r = asn.NextInteger();
			byte[] s = asn.NextInteger();

			byte[] P1363 = new byte[40];

			// r goes right-aligned into bytes 0 to 19. A 21-byte value loses its leading zero sign
			// byte, and a 19-byte value is copied to offset 1 behind one zero. If r fits none of
			// these cases, that half stays all zeros.
			if ( r.Length <= 21 && ( r.Length != 21 || r[0] == 0 ) )
			{
				if ( r.Length == 21 )
				{
					Array.Copy( r, 1, P1363, 0, 20 );
				}
				else if ( r.Length == 20 )
				{
					Array.Copy( r, 0, P1363, 0, 20 );
				}
				else
				{
					int len = r.Length;
					int d = 20 - len;
					Array.Copy( r, 0, P1363, d, len );
				}
			}

			// An s longer than 21 bytes, or 21 bytes without a leading zero, returns the array
			// with bytes 20 to 39 left zero.
			if ( s.Length > 21 )
			{
				return P1363;
			}
			if ( s.Length == 21 && s[0] != 0 )
			{
				return P1363;
			}
			if ( s.Length == 21 )
			{
				Array.Copy( s, 1, P1363, 20, 20 );
			}
			else if ( s.Length == 20 )
			{
				Array.Copy( s, 0, P1363, 20, 20 );
			}
			else
			{
				// A short s is right-aligned to end at byte 39, e.g. 18 bytes start at offset 22.
				int len = s.Length;
				int d = 40 - len;
				Array.Copy( s, 0, P1363, d, len );
			}

			return P1363;
		}
		#endregion
	}
}
