using System;
using System.ComponentModel;

namespace NationalInstruments.Tdms
{
	/// <summary>
	/// Options for creating or opening tdms files.
	/// </summary>
	public class TdmsFileOptions
	{
		private TdmsFileFormat fileFormat;
		private TdmsFileAccess access;
		private bool bufferingDisabled;
		private TdmsByteOrder byteOrder;
		/// <summary>
		/// New options default to Version20. The TdmsFile(string, TdmsFileAccess) constructor
		/// overrides this with Version10.
		/// </summary>
		private const TdmsFileFormat DefaultFileFormat = TdmsFileFormat.Version20;
		private const TdmsFileAccess DefaultAccess = TdmsFileAccess.ReadWrite;
		private const bool DefaultBufferingDisabled = true;
		private const bool DefaultCreateIndexFile = true;
		/// <summary>
		/// Native byte order is the default, which Version10 accepts as well.
		/// </summary>
		private const TdmsByteOrder DefaultByteOrder = TdmsByteOrder.Native;
		private const bool DefaultAllowAnyFileExtension = false;
		private bool createIndexFile;
		private bool allowAnyFileExtension;

		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		///</summary>
		/// <param name="fileFormat">Tdms file format.</param>
		/// <param name="access">The file access level.</param>
		/// <param name="bufferingDisabled">Whether to disable buffering.</param>
		/// <param name="createIndexFile">Whether to create the index file.</param>
		/// <param name="byteOrder">The file byte order.</param>
		public TdmsFileOptions(TdmsFileFormat fileFormat, TdmsFileAccess access, bool bufferingDisabled, bool createIndexFile, TdmsByteOrder byteOrder)
			: this(fileFormat, access, bufferingDisabled, createIndexFile, DefaultAllowAnyFileExtension , byteOrder)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		///</summary>
		/// <param name="fileFormat">Tdms file format.</param>
		/// <param name="access">The file access level.</param>
		/// <param name="bufferingDisabled">Whether to disable buffering.</param>
		/// <param name="createIndexFile">Whether to create the index file.</param>
		/// <param name="allowAnyFileExtension">Set to allow any file extension including files that already exist in the file system.</param>
		/// <param name="byteOrder">The file byte order.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TdmsFileOptions(TdmsFileFormat fileFormat, TdmsFileAccess access, bool bufferingDisabled, bool createIndexFile, bool allowAnyFileExtension, TdmsByteOrder byteOrder)
		{
			// All three enum arguments are checked before any field is assigned, so a failed
			// construction never yields a partly set instance.
			if (!Enum.IsDefined(typeof(TdmsFileFormat), fileFormat))
			{
				throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("fileFormat", (int) fileFormat, typeof(TdmsFileFormat));
			}

			if (!Enum.IsDefined(typeof(TdmsFileAccess), access))
			{
				throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("access", (int) access, typeof(TdmsFileAccess));
			}

			if (!Enum.IsDefined(typeof(TdmsByteOrder), byteOrder))
			{
				throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("byteOrder", (int) byteOrder, typeof(TdmsByteOrder));
			}

			this.fileFormat = fileFormat;
			this.access = access;
			this.bufferingDisabled = bufferingDisabled;
			this.byteOrder = byteOrder;
			this.createIndexFile = createIndexFile;
			this.allowAnyFileExtension = allowAnyFileExtension;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		/// </summary>
		public TdmsFileOptions()
			: this(DefaultFileFormat, DefaultAccess, DefaultBufferingDisabled, DefaultByteOrder)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		/// </summary>
		/// <param name="fileFormat">Tdms file format.</param>
		public TdmsFileOptions(TdmsFileFormat fileFormat)
			: this(fileFormat, DefaultAccess, DefaultBufferingDisabled, DefaultCreateIndexFile, DefaultByteOrder)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		///</summary>
		/// <param name="fileFormat">Tdms file format.</param>
		/// <param name="access">The file access level.</param>
		public TdmsFileOptions(TdmsFileFormat fileFormat, TdmsFileAccess access)
			: this(fileFormat, access, DefaultBufferingDisabled, DefaultCreateIndexFile, DefaultByteOrder)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		///</summary>
		/// <param name="fileFormat">Tdms file format.</param>
		/// <param name="access">The file access level.</param>
		/// <param name="bufferingDisabled">Whether to disable buffering.</param>
		public TdmsFileOptions(TdmsFileFormat fileFormat, TdmsFileAccess access, bool bufferingDisabled)
			: this(fileFormat, access, bufferingDisabled, DefaultCreateIndexFile, DefaultByteOrder)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdmsFileOptions"/> class.
		///</summary>
		/// <param name="fileFormat">Tdms file format.</param>
		/// <param name="access">The file access level.</param>
		/// <param name="bufferingDisabled">Whether to disable buffering.</param>
		/// <param name="byteOrder">The file byte order.</param>
		public TdmsFileOptions(TdmsFileFormat fileFormat, TdmsFileAccess access, bool bufferingDisabled, TdmsByteOrder byteOrder)
			: this(fileFormat, access, bufferingDisabled, DefaultCreateIndexFile, byteOrder)
		{
		}

		/// <summary>
		/// Gets or sets the Tdms file format.
		/// </summary>
		public TdmsFileFormat FileFormat
		{
			get
			{
				return this.fileFormat;
			}

			set
			{
				// The setter applies the same validation as the constructor, so an options object
				// can never hold an undefined format.
				if (!Enum.IsDefined(typeof(TdmsFileFormat), value))
				{
					throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("fileFormat", (int) value, typeof(TdmsFileFormat));
				}

				if (value != this.fileFormat)
				{
					this.fileFormat = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the read and write access for the opened file.
		/// </summary>
		public TdmsFileAccess Access
		{
			get
			{
				return this.access;
			}

			set
			{
				// Undefined access values are rejected, so TdmsFile receives only defined values
				// through these options.
				if (!Enum.IsDefined(typeof(TdmsFileAccess), value))
				{
					throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("access", (int) value, typeof(TdmsFileAccess));
				}

				if (value != this.access)
				{
					this.access = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to disable buffering.
		/// </summary>
		public bool BufferingDisabled
		{
			get
			{
				return this.bufferingDisabled;
			}

			set
			{
				if (value != this.bufferingDisabled)
				{
					this.bufferingDisabled = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the Tdms log file byte order.
		/// </summary>
		public TdmsByteOrder ByteOrder
		{
			get
			{
				return this.byteOrder;
			}

			set
			{
				// Only undefined values are rejected here. The Version10 and byte-order pairing is
				// checked later, when a TdmsFile is constructed.
				if (!Enum.IsDefined(typeof(TdmsByteOrder), value))
				{
					throw Restricted.ExceptionBuilderBase.InvalidEnumArgument("byteOrder", (int) value, typeof(TdmsByteOrder));
				}

				if (value != this.byteOrder)
				{
					this.byteOrder = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether or not to create an index file.
		/// </summary>
		public bool CreateIndexFile
		{
			get
			{
				return this.createIndexFile;
			}

			set
			{
				if (value != this.createIndexFile)
				{
					this.createIndexFile = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether to allow non-tdms file extensions on the main file.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool AllowAnyFileExtension
		{
			get
			{
				return this.allowAnyFileExtension;
			}

			set
			{
				if (value != this.allowAnyFileExtension)
				{
					this.allowAnyFileExtension = value;
				}
			}
		}
	}
}
