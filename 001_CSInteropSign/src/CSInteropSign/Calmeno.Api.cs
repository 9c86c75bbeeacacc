#pragma warning disable 1591

namespace CSInteropSign
{
	using System;

	[Serializable()]
	public sealed class BerDecodeException : System.Exception, System.Runtime.Serialization.ISerializable
	{

		private int m_position;
		/// <summary>
		///     The position at which the decoding error occurred.
		/// </summary>
		public int Position {
			get { return m_position; }
		}

		public override string Message {
			get {
				System.Text.StringBuilder sb = new System.Text.StringBuilder(base.Message);
				// Position reads 0 when the exception was built by a constructor that takes no
				// position.
				sb.AppendFormat(" (Position {0}){1}", m_position,
				                System.Environment.NewLine);
				return sb.ToString();
			}
		}

		/// <summary>
		///     Initialize a new instance of the BerDecodeException class.
		/// </summary>
		public BerDecodeException()
#pragma warning restore 1591
		{
		}

		/// <summary>
		///     Initialize a new instance of the BerDecodeException class with the supplied message.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		public BerDecodeException(string message) : base(message)
		{
		}

		/// <summary>
		///     Initialize a new instance of the BerDecodeException class with the supplied message and
		///     exception parameters.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		/// <param name="ex">Exception parameters.</param>
		public BerDecodeException(string message, System.Exception ex) : base(message, ex)
		{
		}

		/// <summary>
		///     Initialize a new instance of the BerDecodeException class with the supplied
		///     message and position.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		/// <param name="position">The position at which the decoding error occurred.</param>
		public BerDecodeException(string message, int position) : base(message)
		{
			m_position = position;
		}

		/// <summary>
		///     Initialize a new instance of the BerDecodeException class with the supplied message,
		///     position, and exception parameters.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		/// <param name="position">The position at which the decoding error occurred.</param>
		/// <param name="ex">The exception parameters.</param>
		public BerDecodeException(string message, int position, System.Exception ex) : base(message, ex)
		{
			m_position = position;
		}

		/// <summary>
		///     Initialize a new instance of the BerDecodeException class by deserializing the supplied
		///     arguments.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		private BerDecodeException(System.Runtime.Serialization.SerializationInfo info,
		                           System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			// The "Position" key must match the one written in GetObjectData, or deserialization
			// throws.
			m_position = info.GetInt32("Position");
		}

		/// <summary>
		///     Serialize this instance.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		[System.Security.Permissions.SecurityPermission(
			System.Security.Permissions.SecurityAction.Demand,
			SerializationFormatter = true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
		                                   System.Runtime.Serialization.StreamingContext context)
		{
			// Base data is added too, so the message and inner exception round-trip along with
			// Position.
			base.GetObjectData(info, context);
			info.AddValue("Position", m_position);
		}
	}

	/// <summary>
	///     Reads a DER encoded SEQUENCE of INTEGERs, such as a DSA signature (r, s).
	/// </summary>
	public class AsnParser
	{
		private readonly byte[] m_data;
		/// <summary>
		/// This is the index of the next unread byte, and it only moves forward.
		/// </summary>
		private int m_position;

		public AsnParser(byte[] data)
		{
			m_data = data;
			m_position = 0;
		}

		/// <summary>
		///     Reads the header of a SEQUENCE and returns the length of its content.
		/// </summary>
		public int NextSequence()
		{
			// Only the header is consumed. The position stays on the first content byte, so the
			// following NextInteger calls read the elements inside the sequence.
			return ReadHeader(0x30);
		}

		/// <summary>
		///     Reads an INTEGER and returns its content bytes, big-endian as encoded.
		/// </summary>
		public byte[] NextInteger()
		{
			int length = ReadHeader(0x02);
			// This is checked before copying, so truncated input throws BerDecodeException with a
			// position rather than an argument exception from Array.Copy.
			if (m_position + length > m_data.Length)
				throw new BerDecodeException("Integer longer than the data", m_position);
			// Content is returned as encoded, so a leading 0x00 sign byte stays in the result.
			byte[] value = new byte[length];
			Array.Copy(m_data, m_position, value, 0, length);
			m_position += length;
			return value;
		}

		private int ReadHeader(byte tag)
		{
			// The tag must be the very next byte, and nothing is skipped, so elements must be read
			// in their encoded order.
			if (m_position >= m_data.Length || m_data[m_position] != tag)
				throw new BerDecodeException(string.Format("Expected tag 0x{0:X2}", tag), m_position);
			m_position++;
			if (m_position >= m_data.Length)
				throw new BerDecodeException("Missing length", m_position);
			// In the short form a first length byte below 0x80 is the length itself, so 0x14 gives
			// 20.
			int length = m_data[m_position++];
			// A set high bit marks the long form, where the low seven bits give how many length
			// bytes follow. A count of 0 (indefinite form) or more than four bytes is rejected.
			// For 0x82 0x01 0x00 the count is 2 and the length is 0x0100 = 256.
			if ((length & 0x80) != 0) {
				int count = length & 0x7F;
				if (count == 0 || count > 4 || m_position + count > m_data.Length)
					throw new BerDecodeException("Bad length", m_position);
				length = 0;
				for (int i = 0; i < count; i++)
					length = (length << 8) | m_data[m_position++];
			}
			return length;
		}
	}
}

namespace Calmeno.Api
{
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// This is a static registry of platform services. Each property stays null until the matching
	/// Initialize call, and a later call replaces the earlier value.
	/// </summary>
	public static class ApiHelper
	{
		static IOpenFileDialog _openAudioFileDialog;
		static IOpenFileDialog _openFileDialog;
		static IResourceUri _resourceUri;
		static IStringMeasurer _stringMeasurer;
		static IUriResolver _uriResolver;
		static IVideoFrameCatcher _videoFrameCatcher;
		static IBitmapConverter _bitmapConverter;
		static IMediaElementWrapper _mediaElementWrapper;
		static IHtmlEditor _htmlEditor;
		static IMarkupResize _markupResizer;
		static IServiceEditor _serviceEditor;
		static IExternalLinkHandler _externalLinkHandler;
		static IOpenFileDialogStream _openFileDialogStream;
		static IToggleFullscreen _toggleFullscreen;
		static IStreamOpener _streamOpener;
		static IVideoServiceHelper _videoService;

		/// <summary>
		/// A separate name is needed because Initialize(IOpenFileDialog) already sets the general
		/// file dialog with the same parameter type.
		/// </summary>
		public static void InitializeAudioDialog(IOpenFileDialog openAudioFileDialog)
		{
			_openAudioFileDialog = openAudioFileDialog;
		}

		public static IOpenFileDialog OpenAudioFileDialog
		{
			get { return _openAudioFileDialog; }
		}

		/// <summary>
		/// Overloads are picked by the argument's compile-time type, so an object implementing
		/// several of these interfaces may need a cast to set the intended one.
		/// </summary>
		public static void Initialize(IOpenFileDialog openFileDialog)
		{
			_openFileDialog = openFileDialog;
		}

		public static IOpenFileDialog OpenFileDialog
		{
			get { return _openFileDialog; }
		}

		public static IResourceUri ResourceUri
		{
			get { return _resourceUri; }
		}

		public static void Initialize(IResourceUri resourceUri)
		{
			_resourceUri = resourceUri;
		}

		public static IStringMeasurer StringMeasurer
		{
			get { return _stringMeasurer; }
		}

		public static void Initialize(IStringMeasurer stringMeasurer)
		{
			_stringMeasurer = stringMeasurer;
		}

		public static IUriResolver UriResolver
		{
			get { return _uriResolver; }
		}

		public static void Initialize(IUriResolver uriResolver)
		{
			_uriResolver = uriResolver;
		}

		public static IVideoFrameCatcher VideoFrameCatcher
		{
			get { return _videoFrameCatcher; }
		}

		public static void Initialize(IVideoFrameCatcher videoFrameCatcher)
		{
			_videoFrameCatcher = videoFrameCatcher;
		}

		public static IBitmapConverter BitmapConverter
		{
			get { return _bitmapConverter; }
		}

		public static void Initialize(IBitmapConverter bitmapConverter)
		{
			_bitmapConverter = bitmapConverter;
		}

		public static IMediaElementWrapper MediaElementWrapper
		{
			get { return _mediaElementWrapper; }
		}

		public static void Initialize(IMediaElementWrapper mediaElementWrapper)
		{
			_mediaElementWrapper = mediaElementWrapper;
		}

		public static IHtmlEditor HtmlEditor
		{
			get { return _htmlEditor; }
		}

		public static void Initialize(IHtmlEditor htmlEditor)
		{
			_htmlEditor = htmlEditor;
		}

		public static IMarkupResize MarkupResizer
		{
			get { return _markupResizer; }
		}

		public static void Initialize(IMarkupResize markupResize)
		{
			_markupResizer = markupResize;
		}

		public static IServiceEditor ServiceEditor
		{
			get { return _serviceEditor; }
		}

		public static void Initialize(IServiceEditor serviceEditor)
		{
			_serviceEditor = serviceEditor;
		}

		public static IExternalLinkHandler ExternalLinkHandler
		{
			get { return _externalLinkHandler; }
		}

		public static void Initialize(IExternalLinkHandler externalLinkHandler)
		{
			_externalLinkHandler = externalLinkHandler;
		}

		public static IOpenFileDialogStream OpenFileDialogStream
		{
			get { return _openFileDialogStream; }
		}

		public static void Initialize(IOpenFileDialogStream openFileDialogStream)
		{
			_openFileDialogStream = openFileDialogStream;
		}

		public static IToggleFullscreen ToggleFullscreen
		{
			get { return _toggleFullscreen; }
		}

		public static void Initialize(IToggleFullscreen toggleFullscreen)
		{
			_toggleFullscreen = toggleFullscreen;
		}

		public static IStreamOpener StreamOpener
		{
			get { return _streamOpener; }
		}

		public static void Initialize(IStreamOpener streamOpener)
		{
			_streamOpener = streamOpener;
		}

		public static IVideoServiceHelper VideoServiceHelper
		{
			get { return _videoService; }
		}

		public static void Initialize(IVideoServiceHelper videoService)
		{
			_videoService = videoService;
		}
	}

	class SignChecker
	{
		/// <summary>
		/// Объект верификации ЭЦП
		/// </summary>
		DSASignatureDeformatter _deformatter;
		/// <summary>
		/// Заполнитель хэш-суммы до длины, требуемой для верификации (20 байт)
		/// </summary>
		readonly short _fillValue;
		/// <summary>
		/// ЭЦП в виде массива байт
		/// </summary>
		readonly byte[] _signature;

		/// <summary>
		/// Создаёт объект проверки подписи
		/// </summary>
		/// <param name="deformatter">Объект верификации ЭЦП</param>
		/// <param name="fillValue">Заполнитель хэш-суммы до длины, требуемой для верификации (20 байт)</param>
		/// <param name="signature">ЭЦП в виде массива байт</param>
		public SignChecker(DSASignatureDeformatter deformatter, short fillValue, byte[] signature)
		{
			_deformatter = deformatter;
			_fillValue = fillValue;
			_signature = signature;
		}

		/// <summary>
		/// Проверяет ЭЦП на основании заранее заданных параметров
		/// </summary>
		/// <returns>
		/// TRUE - ЭЦП верна
		/// FALSE - ЭЦП неверна
		/// </returns>
		public bool Check()
		{
			byte[] sig = new byte[20];
			// The 20-byte hash is ten copies of _fillValue, low byte first, so 0x1234 gives 34 12
			// 34 12 ... 34 12.
			for (int i = 0; i < 10; i++)
			{
				sig[i * 2] = (byte)(_fillValue & 0xFF);
				sig[i * 2 + 1] = (byte)((_fillValue >> 8) & 0xFF);
			}

			// The signature is checked against this fixed pattern, not against a hash of any data.
			return _deformatter.VerifySignature(sig, _signature);
		}

		public bool CheckAnyData(string magic)
		{
			Encoding enc = Encoding.GetEncoding(1251);
			// The encoded bytes go to VerifySignature as the hash itself, so magic must encode to
			// the hash length the deformatter accepts. In code page 1251 each character is one
			// byte.
			byte[] sig = enc.GetBytes(magic);
			return _deformatter.VerifySignature(sig, _signature);
		}
	}
}
