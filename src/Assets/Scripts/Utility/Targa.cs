/*
 * Writes a Texture2D to disk as an uncompressed 32-bit TGA file. The static WriteFile builds an
 * instance whose Init methods fill the header, pixel, extension-area and footer structs in that
 * order, since later ones read fields set by earlier ones. The Write methods then emit them:
 * header at offset 0, pixels from offset 18, the extension area at the offset stored in the
 * footer, and the footer wherever the extension area left the stream. BinaryWriter writes
 * multi-byte fields little-endian.
 */
using UnityEngine;

public class Targa
{
	private TargaHeader m_header;
	private TargaImageData m_imageData;
	private TargaExtensionArea m_extensionArea;
	private TargaFooter m_footer;
	
	private bool m_isValid;
	private Targa()
	{
		m_isValid = true;
	}
	
	// Structures
	public struct TargaHeader
	{
		/// <summary>
		/// Field order matches WriteHeader: 3 single bytes, a 5-byte color map spec and a 10-byte
		/// image spec, 18 bytes in all.
		/// </summary>
		public byte m_idLength;
		public byte m_colorMapType; // 0 or 1
		public byte m_imageType;
		public ColorMapSpec m_colorMapSpec;
		public ImageSpec m_imageSpec;
	};
	public struct ColorMapSpec
	{
		public short m_firstEntryIndex, m_length;
		public byte m_entrySize;
	};
	public struct ImageSpec
	{
		public short m_xOrigin;
		public short m_yOrigin;
		public short m_width;
		public short m_height;
		public byte m_pixelDepth;
		public byte m_imageDescriptor;
	};
	public struct TargaImageData
	{
		public byte[] m_imageID;
		public byte[] m_colorMapData;
		/// <summary>
		/// Pixels in GetPixels32 order, written one after another.
		/// </summary>
		public Color32[] m_imageData;
	};
	public struct TargaExtensionArea
	{
		public short m_size;
		public byte[] m_authorName;
		public byte[] m_authorComments; //[324]
		public short[] m_dateTimeStamp; //[6];
		public byte[] m_jobName;
		public short[] m_jobTime; //[3];
		public byte[] m_softwareID;	//[41];
		public byte[] m_softwareVer; //[3];
		public long m_keyColor;
		public short[] m_pixelAspectRatio; //[2];
		public short[] m_gammaValue; //[2];
		public long m_colorCorrectionOffset;
		public long m_postageStampOffset;
		public long m_scanLineOffset;
		public byte m_attribType;
			
		public byte[,] m_scanLineTable;
		public PostageStampData m_postageStamp;
		public short[,] m_colorCorrectionTable;
	}
	public struct PostageStampData
	{
		public byte m_xSize;
		public byte m_ySize;
		public byte[] m_imageData; //[]
	};
	public struct TargaFooter
	{
		public long m_extensionOffset;
		public long m_devDirectoryOffset;
		public byte[] m_signature;
		public byte m_period;
		public byte m_eof;
	};
	private enum TGAColorValue
	{
		TGA_BLUE  = 0,
		TGA_GREEN = 1,
		TGA_RED   = 2,
		TGA_ALPHA = 3
	}

	// File I/O
	private int WriteHeader(System.IO.BinaryWriter binWriter)
	{
		// Seeks so the header lands at the start of the file whatever the stream position.
		binWriter.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);

		// Write header
		binWriter.Write(m_header.m_idLength);
		binWriter.Write(m_header.m_colorMapType);
		binWriter.Write(m_header.m_imageType);
		binWriter.Write(m_header.m_colorMapSpec.m_firstEntryIndex);
		binWriter.Write(m_header.m_colorMapSpec.m_length);
		binWriter.Write(m_header.m_colorMapSpec.m_entrySize);
		binWriter.Write(m_header.m_imageSpec.m_xOrigin);
		binWriter.Write(m_header.m_imageSpec.m_yOrigin);
		binWriter.Write(m_header.m_imageSpec.m_width);
		binWriter.Write(m_header.m_imageSpec.m_height);
		binWriter.Write(m_header.m_imageSpec.m_pixelDepth);
		binWriter.Write(m_header.m_imageSpec.m_imageDescriptor);
		return 0;
	}
	private int WriteImageData(System.IO.BinaryWriter binWriter)
	{
		// 18 is the header length, so the ID, color map and pixels follow the header directly.
		binWriter.BaseStream.Seek(18, System.IO.SeekOrigin.Begin);

		if (m_header.m_idLength > 0)
		{
			binWriter.Write(m_imageData.m_imageID);	// Image ID
		}
		if (m_header.m_colorMapType > 0)
		{
			binWriter.Write(m_imageData.m_colorMapData);	// Color map data
		}
		// Runs width times height times, so the pixel array must hold at least that many entries.
		for (int i = 0; i < (m_header.m_imageSpec.m_height * m_header.m_imageSpec.m_width); ++i)
		{
			// Depth 8 writes alpha only; every other depth writes blue, green, red, alpha, 4 bytes
			// per pixel, the blue-first order TGAColorValue lists. WriteFile always passes 32.
			if (m_header.m_imageSpec.m_pixelDepth == 8)
			{
				binWriter.Write(m_imageData.m_imageData[i].a);
			}
			else
			{
				binWriter.Write(m_imageData.m_imageData[i].b);
				binWriter.Write(m_imageData.m_imageData[i].g);
				binWriter.Write(m_imageData.m_imageData[i].r);
				binWriter.Write(m_imageData.m_imageData[i].a);

			}
		}

		return 0;
	}
	private int WriteExtensionArea(System.IO.BinaryWriter binWriter)
	{
		// An offset of zero means no extension area, so the footer follows the pixel data.
		if(m_footer.m_extensionOffset == 0)
			return 0;

		binWriter.BaseStream.Seek((int)m_footer.m_extensionOffset, System.IO.SeekOrigin.Begin);
		binWriter.Write(m_extensionArea.m_size);
		binWriter.Write(m_extensionArea.m_authorName);
		// The arrays from InitExtensionArea are already 41 and 324 bytes, so these padding loops
		// add nothing; for shorter arrays each Write('\0') adds one byte under BinaryWriter's
		// default UTF-8 encoding.
		for(int i = m_extensionArea.m_authorName.Length; i < 41; ++i)
		{
			binWriter.Write('\0');
		}
		binWriter.Write(m_extensionArea.m_authorComments);
		for (int i = m_extensionArea.m_authorComments.Length; i < (81*4); ++i)
		{
			binWriter.Write('\0');
		}
		foreach (short dir in m_extensionArea.m_dateTimeStamp)
		{
			binWriter.Write(dir);
		}
		binWriter.Write(m_extensionArea.m_jobName);
		for (int i = m_extensionArea.m_jobName.Length; i < 41; ++i)
		{
			binWriter.Write('\0');
		}
		foreach (short dir in m_extensionArea.m_jobTime)
		{
			binWriter.Write(dir);
		}
		binWriter.Write(m_extensionArea.m_softwareID);
		for (int i = m_extensionArea.m_softwareID.Length; i < 41; ++i)
		{
			binWriter.Write('\0');
		}
		binWriter.Write(m_extensionArea.m_softwareVer);
		binWriter.Write(m_extensionArea.m_keyColor);
		foreach (short dir in m_extensionArea.m_pixelAspectRatio)
		{
			binWriter.Write(dir);
		}
		foreach (short dir in m_extensionArea.m_gammaValue)
		{
			binWriter.Write(dir);
		}
		binWriter.Write(m_extensionArea.m_colorCorrectionOffset);
		binWriter.Write(m_extensionArea.m_postageStampOffset);
		binWriter.Write(m_extensionArea.m_scanLineOffset);
		binWriter.Write(m_extensionArea.m_attribType);
		
		return 0;
	}
	private int WriteFooter(System.IO.BinaryWriter binWriter)
	{
		// No seek: the footer goes wherever the previous write left the stream, after the
		// extension area.
		binWriter.Write(m_footer.m_extensionOffset);
		binWriter.Write(m_footer.m_devDirectoryOffset);
		binWriter.Write(m_footer.m_signature);
		binWriter.Write(m_footer.m_period);
		binWriter.Write(m_footer.m_eof);
		return 0;
	}

	// Write Interface
	public static void WriteFile(string filename, Texture2D tex)
	{
		Targa targa = new Targa();
		// Width and height are cast to short to fit the header fields.
		targa.WriteFile(filename, tex.GetPixels32(), (short)tex.width, (short)tex.height);
	}
	private bool IsValid()
	{
		return m_isValid;
	}
	private int WriteFile(string filename, Color32[] pixels, short w, short h)
	{
		// FileMode.Create replaces any existing file of that name.
		System.IO.FileStream tgaStream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
		System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(tgaStream);
		
		// Order matters: InitExtensionArea reads width and height for the aspect ratio, and
		// InitFooter reads the header sizes and the extension size.
		InitHeader(0, 0, w, h, 32);
		InitImageData(pixels);
		InitExtensionArea();
		InitFooter();

		WriteHeader(binWriter);
		WriteImageData(binWriter);
		WriteExtensionArea(binWriter);
		WriteFooter(binWriter);
		
		binWriter.Flush();
		binWriter.Close();	
		tgaStream.Close();
		return 0;
	}

	private void InitHeader(short xOrigin, short yOrigin, short width, short height, byte pixelDepth)
	{
		m_header.m_colorMapType = 0;
		// Type 2 is uncompressed true-color in the TGA format, with no color map.
		m_header.m_imageType = 2;

		m_header.m_colorMapSpec.m_firstEntryIndex = 0;
		m_header.m_colorMapSpec.m_length = 0;
		m_header.m_colorMapSpec.m_entrySize = 0;

		m_header.m_imageSpec.m_xOrigin = xOrigin;
		m_header.m_imageSpec.m_yOrigin = yOrigin;
		m_header.m_imageSpec.m_width = width;
		m_header.m_imageSpec.m_height = height;
		m_header.m_imageSpec.m_pixelDepth = pixelDepth;
		// Descriptor 0 puts the image origin at the bottom-left, matching GetPixels32's
		// bottom-row-first order.
		m_header.m_imageSpec.m_imageDescriptor = 0;
		m_header.m_idLength = 0;
	}
	private void InitImageData(Color32[] imageData)
	{
		m_imageData.m_imageData = imageData;
	}
	private void InitExtensionArea()
	{
		// A nonzero size makes InitFooter compute an extension offset.
		m_extensionArea.m_size = 495;
		
		// Init Author Name String
		m_extensionArea.m_authorName = new byte[41];
		string line = "SAMPLE STUDIO";
		int iter = 0;
		// Each char is narrowed to one byte, and the text must fit in the 41-byte array.
		foreach(var c in line)
		{
			m_extensionArea.m_authorName[iter++] = (byte)c;
		}

		
		// Init Author Comment String
		m_extensionArea.m_authorComments = new byte[324];
		line = "Auto-generated by Unity Targa.cs";
		iter = 0;
		foreach(var c in line)
		{
			m_extensionArea.m_authorComments[iter++] = (byte)c;
		}

		// Init Time/Date Stamp
		System.DateTime timeStamp = System.DateTime.Now;
		// Local time, stored as month, day, year, hour, minute, second.
		m_extensionArea.m_dateTimeStamp = new short[] {(short)timeStamp.Month, (short)timeStamp.Day, (short)timeStamp.Year, 
			(short)timeStamp.Hour, (short)timeStamp.Minute, (short)timeStamp.Second};

		
		// Job name, time
		m_extensionArea.m_jobName = new byte[41];
		m_extensionArea.m_jobTime = new short[3];
		
		
		// Software Info
		m_extensionArea.m_softwareID = new byte[41];
		iter = 0;
		foreach(var c in line)
		{
			m_extensionArea.m_softwareID[iter++] = (byte)c;
		}
		m_extensionArea.m_softwareVer = new byte[3];

		m_extensionArea.m_keyColor = 0;
		// Aspect ratio is stored as width over height.
		m_extensionArea.m_pixelAspectRatio = new short[] {m_header.m_imageSpec.m_width, m_header.m_imageSpec.m_height};
		m_extensionArea.m_gammaValue = new short[2] {1,0};  // 1:0
		m_extensionArea.m_colorCorrectionOffset = 0;
		m_extensionArea.m_postageStampOffset = 0;
		m_extensionArea.m_scanLineOffset = 0;
		
		m_extensionArea.m_attribType = 3;

	}
	private void InitFooter()
	{
		if(m_extensionArea.m_size > 0)
		{
			long colorSize = m_header.m_colorMapSpec.m_length * m_header.m_colorMapSpec.m_entrySize;
			// E.g. a 2×2 image at 32 bits gives 2*2*32/8 = 16 bytes, so the offset is 18+0+0+16 =
			// 34, exactly where WriteImageData stops.
			long imageSize = (m_header.m_imageSpec.m_height * m_header.m_imageSpec.m_width * m_header.m_imageSpec.m_pixelDepth)/8;
			m_footer.m_extensionOffset    = 18 + m_header.m_idLength + colorSize + imageSize;
		}
		else
		{
			m_footer.m_extensionOffset    = 0;
		}
		m_footer.m_devDirectoryOffset = 0;
		
		var u = new System.Text.UTF8Encoding();
		// The 16 ASCII bytes are followed by the byte 46 (ASCII '.') and a zero byte.
		m_footer.m_signature = u.GetBytes("TRUEVISION-XFILE");
		m_footer.m_period = 46; 
		m_footer.m_eof = 0;
	}
}
