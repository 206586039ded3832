/*
 * Reads DDS texture files by splitting them into a fixed 128-byte header and the pixel data that
 * follows. Header parsing takes the compression code and the width and height from fixed offsets,
 * and maps the code to DXT5 or DXT1. Callers can read the whole file, only the header or only the
 * data. The byte-array overloads expect the complete file contents.
 */
using UnityEngine;

/// Provide a basic dds reader


    // DDS Header info
    public class DDSInfoAndData
    {
        /// <summary>
        /// Holds everything after the 128-byte header, so the header bytes are not included.
        /// </summary>
        public byte[] imageDataBytes;

        public int width;
        public int height;
        public TextureFormat format;

        public DDSInfoAndData(int w, int h, TextureFormat f, byte[] b)
        {
            this.width = w;
            this.height = h;
            this.format = f;
            this.imageDataBytes = b;
        }
    }

    // DDS Header info
    public class DDSInfo
    {
        public int width;
        public int height;
        public TextureFormat format;

        public DDSInfo(int w, int h, TextureFormat f)
        {
            this.width = w;
            this.height = h;
            this.format = f;
        }
    }

    public static class DDSHandler
    {
        public static byte[] ReadDDSFile(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public static byte[] ReadDDSImageData(string path)
        {
            byte[] dds;
            // Positioning the stream past the header means the read returns only the pixel data.
            // Opening throws if the file does not exist.
            var headerSize = 128;

            using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open))
            {
                // skip the header stuff
                fs.Position = headerSize;

                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fs))
                {
                    dds = reader.ReadBytes((int)(fs.Length - headerSize));
                }
            }

            return dds;
        }

        public static byte[] ReadDDSFileHeader(string path)
        {
            byte[] dds;
            var headerSize = 128;

            using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open))
            {
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fs))
                {
                    // Returns fewer than 128 bytes if the file is shorter, which would break the
                    // fixed-offset reads in GetDDSInfoFromBytes.
                    dds = reader.ReadBytes(headerSize);
                }
            }

            return dds;
        }

        public static DDSInfo GetDDSInfoFromBytes(byte[] ddsHeaderBytes)
        {
            TextureFormat tf;

            int DDS_HEADER_FOURCC = 84;
            // The four code bytes are combined with the first byte in the highest position, then
            // compared against the two named constants.
            int fourCC = ddsHeaderBytes[DDS_HEADER_FOURCC] << 24 |
                ddsHeaderBytes[DDS_HEADER_FOURCC + 1] << 16 |
                ddsHeaderBytes[DDS_HEADER_FOURCC + 2] << 8 |
                ddsHeaderBytes[DDS_HEADER_FOURCC + 3];

            var DDS_HEADER_FOURCC_DXT1 = 1146639409;
            var DDS_HEADER_FOURCC_DXT5 = 1146639413;

            if (fourCC == DDS_HEADER_FOURCC_DXT5)
            {
                tf = TextureFormat.DXT5;
            }
            else if (fourCC == DDS_HEADER_FOURCC_DXT1)
            {
                tf = TextureFormat.DXT1;
            }
            else
            {
                // Any other code also falls back to DXT1, so an unsupported format is not
                // reported.
                tf = TextureFormat.DXT1;
            }

            var DDS_HEADER_WIDTH = 16;
            var DDS_HEADER_HEIGHT = 12;

            // Only the two low bytes are read, in little-endian order. For example, bytes 0x00,
            // 0x04 give 0 + 4 × 256 = 1024. Higher bytes are ignored, so dimensions above 65535
            // would be cut.
            int h = ddsHeaderBytes[DDS_HEADER_HEIGHT + 0] + (ddsHeaderBytes[DDS_HEADER_HEIGHT + 1] * 0x100);
            int w = ddsHeaderBytes[DDS_HEADER_WIDTH + 0] + (ddsHeaderBytes[DDS_HEADER_WIDTH + 1] * 0x100);

            return new DDSInfo(w, h, tf);
        }

        public static DDSInfo ReadDDSInfoFromFile(string path)
        {
            return GetDDSInfoFromBytes(ReadDDSFileHeader(path));
        }

        public static DDSInfoAndData GetDDSInfoAndDataFromBytes(byte[] ddsAllBytes)
        {
            var headerSize = 128;

            // Input shorter than the header gives a negative count, and the array allocation then
            // throws.
            int imageDataByteCount = ddsAllBytes.Length - headerSize;
            byte[] imageDataBytes = new byte[imageDataByteCount];

            System.Buffer.BlockCopy(ddsAllBytes, headerSize, imageDataBytes, 0, imageDataByteCount);

            // Works because the full file starts with the header, so the same offsets apply as
            // with ReadDDSFileHeader.
            DDSInfo info = GetDDSInfoFromBytes(ddsAllBytes);

            return new DDSInfoAndData(info.width, info.height, info.format, imageDataBytes);
        }

        public static DDSInfoAndData ReadDDSInfoAndDataFromFile(string path)
        {
            return GetDDSInfoAndDataFromBytes(System.IO.File.ReadAllBytes(path));
        }
    }
