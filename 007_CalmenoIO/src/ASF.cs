/*
 * Reads and writes two custom container objects inside an ASF file: one holds an AVS project
 * payload, and the others each hold a named image. Every object is treated as the standard ASF
 * layout: a 16-byte GUID, then a 64-bit size that counts the whole object including those 24
 * bytes. GetNextBlock walks this chain from the stream's current position to locate a container.
 * New containers are placed right after the ASF Data object. WriteBlock and DeleteBlock edit the
 * file in place by saving everything after the affected range, resizing the stream and writing
 * that tail back. IsAsf leaves Position at 0, which the public methods rely on before they start
 * scanning.
 */
using System;
using System.Text;
using System.IO;

namespace Calmeno.IO
{
    // Advanced Streaming Format object GUIDs.
    public class AsfGuids
    {
        /// <summary>
        /// GUID of the container that stores an AVS payload. ReadAvs and WriteAvs search the
        /// top-level objects for it, and WriteAvs creates one after the Data object when none
        /// exists.
        /// </summary>
        public static readonly Guid Calmeno_AVS_Container = new Guid("{1006106B-F1C0-4E3A-B437-807253F7E75C}");
        /// <summary>
        /// GUID of the container that stores one image. A file may hold several, told apart only by
        /// the UTF-8 name stored inside each.
        /// </summary>
        public static readonly Guid Calmeno_Image_Container = new Guid("{2502E6C7-AA19-4C59-9A91-81D67FC45EBD}");
        public static readonly Guid ASF_Advanced_Content_Encryption_Object = new Guid("{43058533-6981-49E6-9B74-AD12CB86D58C}");
        public static readonly Guid ASF_Advanced_Mutual_Exclusion_Object = new Guid("{A08649CF-4775-4670-8A16-6E35357566CD}");
        public static readonly Guid ASF_Audio_Media = new Guid("{F8699E40-5B4D-11CF-A8FD-00805F5C442B}");
        public static readonly Guid ASF_Bandwidth_Sharing_Object = new Guid("{A69609E6-517B-11D2-B6AF-00C04FD908E9}");
        public static readonly Guid ASF_Binary_Media = new Guid("{3AFB65E2-47EF-40F2-AC2C-70A90D71D343}");
        public static readonly Guid ASF_Bitrate_Mutual_Exclusion_Object = new Guid("{D6E229DC-35DA-11D1-9034-00A0C90349BE}");
        public static readonly Guid ASF_Codec_List_Object = new Guid("{86D15240-311D-11D0-A3A4-00A0C90348F6}");
        public static readonly Guid ASF_Command_Media = new Guid("{59DACFC0-59E6-11D0-A3AC-00A0C90348F6}");
        public static readonly Guid ASF_Compatibility_Object = new Guid("{75b22630-668E-11CF-A6D9-00AA0062CE6C}");
        public static readonly Guid ASF_Content_Branding_Object = new Guid("{2211b3fa-bd23-11d2-b4b7-00a0c955fc6e}");
        public static readonly Guid ASF_Content_Description_Object = new Guid("{75b22633-668E-11CF-A6D9-00AA0062CE6C}");
        public static readonly Guid ASF_Content_Encryption_Object = new Guid("{2211b3fb-bd23-11d2-b4b7-00a0c955fc6e}");
        /// <summary>
        /// The Data object is the anchor for new containers: they are written at its offset plus
        /// its size.
        /// </summary>
        public static readonly Guid ASF_Data_Object = new Guid("{75b22636-668E-11CF-A6D9-00AA0062CE6C}");
        public static readonly Guid ASF_Degradable_JPEG_Media = new Guid("{35907DE0-E415-11CF-A917-00805F5C442B}");
        public static readonly Guid ASF_Digital_Signature_Object = new Guid("{2211b3fc-bd23-11d2-b4b7-00a0c955fc6e}");
        public static readonly Guid ASF_Error_Correction_Object = new Guid("{75b22635-668E-11CF-A6D9-00AA0062CE6C}");
        public static readonly Guid ASF_Extended_Content_Description_Object = new Guid("{D2D0A440-E307-11D2-97F0-00A0C95EA850}");
        public static readonly Guid ASF_Extended_Content_Encryption_Object = new Guid("{298ae614-2622-4c17-b935-dae07ee9289c}");
        public static readonly Guid ASF_Extended_Stream_Properties_Object = new Guid("{14E6A5CB-C672-4332-8399-A96952065B5A}");
        public static readonly Guid ASF_File_Properties_Object = new Guid("{8CABDCA1-A947-11CF-8EE4-00C00C205365}");
        public static readonly Guid ASF_File_Transfer_Media = new Guid("{91BD222C-F21C-497A-8B6D-5AA86BFC0185}");
        public static readonly Guid ASF_Group_Mutual_Exclusion_Object = new Guid("{D1465A40-5A79-4338-B71B-E36B8FD6C249}");
        public static readonly Guid ASF_Header_Extension_Object = new Guid("{5FBF03B5-A92E-11CF-8EE3-00C00C205365}");
        /// <summary>
        /// IsAsf compares a stream's first 16 bytes with this GUID, so a file counts as ASF only
        /// when it starts with the Header object.
        /// </summary>
        public static readonly Guid ASF_Header_Object = new Guid("{75B22630-668E-11CF-A6D9-00AA0062CE6C}");
        public static readonly Guid ASF_Index_Object = new Guid("{D6E229D3-35DA-11D1-9034-00A0C90349BE}");
        public static readonly Guid ASF_Index_Parameters_Object = new Guid("{D6E229DF-35DA-11D1-9034-00A0C90349BE}");
        public static readonly Guid ASF_JFIF_Media = new Guid("{B61BE100-5B4E-11CF-A8FD-00805F5C442B}");
        public static readonly Guid ASF_Language_List_Object = new Guid("{7C4346A9-EFE0-4BFC-B229-393EDE415C85}");
        public static readonly Guid ASF_Marker_Object = new Guid("{F487CD01-A951-11CF-8EE6-00C00C205365}");
        public static readonly Guid ASF_Media_Object_Index_Object = new Guid("{FEB103F8-12AD-4C64-840F-2A1D2F7AD48C}");
        public static readonly Guid ASF_Media_Object_Index_Parameters_Object = new Guid("{6B203BAD-3F11-48E4-ACA8-D7613DE2CFA7}");
        public static readonly Guid ASF_Metadata_Library_Object = new Guid("{44231C94-9498-49D1-A141-1D134E457054}");
        public static readonly Guid ASF_Metadata_Object = new Guid("{c5f8cbea-5baf-4877-8467-aa8c44fa4cca}");
        public static readonly Guid ASF_Padding_Object = new Guid("{1806D474-CADF-4509-A4BA-9AABCB96AAE8}");
        public static readonly Guid ASF_Script_Command_Object = new Guid("{1EFB1A30-0B62-11D0-A39B-00A0C90348F6}");
        public static readonly Guid ASF_Simple_Index_Object = new Guid("{33000890-E5B1-11CF-89F4-00A0C90349CB}");
        public static readonly Guid ASF_Stream_Bitrate_Properties_Object = new Guid("{7BF875CE-468D-11D1-8D82-006097C9A2B2}");
        public static readonly Guid ASF_Stream_Prioritization_Object = new Guid("{d4fed15b-88d3-454f-81f0-ed5c45999e24}");
        public static readonly Guid ASF_Stream_Properties_Object = new Guid("{B7DC0791-A9B7-11CF-8EE6-00C00C205365}");
        public static readonly Guid ASF_Timecode_Index_Object = new Guid("{3CB73FD0-0C4A-4803-953D-EDF7B6228F0C}");
        public static readonly Guid ASF_Timecode_Index_Parameters_Object = new Guid("{F55E496D-9797-4B5D-8C8B-604DFE9BFB24}");
        public static readonly Guid ASF_Video_Media = new Guid("{BC19EFC0-5B4D-11CF-A8FD-00805F5C442B}");
    }


    /// <summary>
    /// Position is the only shared state. Most methods set it themselves before reading, and most
    /// leave it moved on return.
    /// </summary>
    public static class FileASF
    {
        /// <summary>
        /// Returns the payload of the first AVS container as a new MemoryStream, or null when the
        /// file has none. The container is read as GUID, size, a 4-byte payload length at offset
        /// 24, and then the payload. Throws when the stream does not start with the Header GUID or
        /// when the stored length exceeds the bytes left.
        /// </summary>
        public static System.IO.Stream ReadAvs(System.IO.Stream asfFileStream)
        {
            if (!FileASF.IsAsf(asfFileStream))
            {
                throw new Exception("Invalid ASF file format");
            }

            // IsAsf has rewound to 0, so the scan starts at the first top-level object.
            FileASF.ASFBlockInfo avsBlockInfo = FileASF.GetNextBlock(asfFileStream, AsfGuids.Calmeno_AVS_Container);
            if (avsBlockInfo != null)
            {
                try
                {
                    byte[] buff = new byte[4];
                    // Skip the 24-byte object header; the payload length comes right after it.
                    asfFileStream.Position = avsBlockInfo.Offset + 24;
                    asfFileStream.Read(buff, 0, 4);
                    uint avsSize = System.BitConverter.ToUInt32(buff, 0);
                    // Rejects a corrupt length before allocating. For example, with 500 bytes left
                    // after the length field, a stored length of 600 throws here.
                    if (avsSize > asfFileStream.Length - asfFileStream.Position)
                    {
                        throw new Exception("Invalid ASF file format");
                    }
                    byte[] avsBuff = new byte[avsSize];
                    asfFileStream.Read(avsBuff, 0, avsBuff.Length);

                    return new System.IO.MemoryStream(avsBuff);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // A missing AVS container is not an error; the caller gets null.
            return null;
        }

        /// <summary>
        /// Stores all of avs as the file's AVS container. An existing container is replaced in
        /// place; otherwise a new one is inserted right after the Data object. Length bytes are
        /// read from avs's current position, so the caller positions it at its start. Throws if the
        /// file is not ASF or has no Data object.
        /// </summary>
        public static void WriteAvs(System.IO.Stream avs, System.IO.Stream asf)
        {
            if (!FileASF.IsAsf(asf))
            {
                throw new Exception("Invalid ASF file format");
            }

            // Each search starts at 0 so it walks top-level objects from the Header onward.
            asf.Position = 0;

            FileASF.ASFBlockInfo dataBlockInfo = FileASF.GetNextBlock(asf, AsfGuids.ASF_Data_Object);
            if (dataBlockInfo == null)
            {
                throw new Exception("Invalid ASF file format");
            }

            // Rewind again, because the Data search left Position inside the file.
            asf.Position = 0;
            FileASF.ASFBlockInfo avsBlockInfo = FileASF.GetNextBlock(asf, AsfGuids.Calmeno_AVS_Container);

            if (avsBlockInfo == null)
            {
                // A new ASFBlockInfo has Size 0, so WriteBlock below inserts without removing any
                // existing bytes.
                avsBlockInfo = new FileASF.ASFBlockInfo();
                avsBlockInfo.Offset = dataBlockInfo.Offset + dataBlockInfo.Size;
            }

            // The container size counts its own 16-byte GUID, 8-byte size and 4-byte length. For
            // example, a 100-byte payload gives 128.
            ulong newAvsSize =(ulong)avs.Length + 28;

            System.IO.MemoryStream avsTemp = new System.IO.MemoryStream();
            avsTemp.Write(AsfGuids.Calmeno_AVS_Container.ToByteArray(), 0, 16);
            avsTemp.Write(BitConverter.GetBytes(newAvsSize), 0, 8);
            // The payload length is stored as 32 bits; ReadAvs checks it against the bytes
            // remaining.
            avsTemp.Write(BitConverter.GetBytes((uint)avs.Length), 0, 4);

            byte[] avsBuff = new byte[avs.Length];
            avs.Read(avsBuff, 0, (int)avs.Length);

            avsTemp.Write(avsBuff, 0, avsBuff.Length);
            // Passing the old container size drops the previous copy, and the rest of the file is
            // shifted to follow the new block.
            FileASF.WriteBlock(asf, avsBlockInfo.Offset, avsTemp, avsBlockInfo.Size);


        }

        /// <summary>
        /// Checks that the 16 bytes at the current position equal the ASF Header GUID. On return
        /// Position is 0, which callers count on before they scan.
        /// </summary>
        public static bool IsAsf(System.IO.Stream asfFileStream)
        {
            byte[] buff = new byte[16];
            asfFileStream.Read(buff, 0, 16);
            asfFileStream.Position = 0;

            Guid guid = new Guid(buff);

            return (guid == AsfGuids.ASF_Header_Object);
        }

        /// <summary>
        /// Finds the image container whose stored name equals imageName (ordinal, case-sensitive)
        /// and returns its bytes in imageBuffer. imageBuffer stays null if no container matches.
        /// Throws FileNotFoundException for a missing file, and throws an exception for a non-ASF
        /// file or for a stored length larger than the bytes left.
        /// </summary>
        public static void ReadImage(string imageName, string asfFileName, out byte[] imageBuffer)
        {
            // imageName key
            // asfFileNAme full path string
            // imageBuffer image binary in where byte[]
            imageBuffer = null;

            if (!File.Exists(asfFileName))
            {
                throw new FileNotFoundException();
            }

            // The file is opened for reading only and shared, so it can be read while another
            // process has the file open.
            using (FileStream fileStream = File.Open(asfFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (!FileASF.IsAsf(fileStream))
                {
                    throw new Exception("Invalid ASF file format");
                }

                fileStream.Position = 0;

                // Each pass finds the next image container, starting from the current position.
                while (fileStream.Position < fileStream.Length)
                {
                    FileASF.ASFBlockInfo imageBlockInfo = FileASF.GetNextBlock(fileStream, AsfGuids.Calmeno_Image_Container);

                    if (imageBlockInfo != null)
                    {
                        // ReadName leaves Position just after the name, which is where the 4-byte
                        // image length is stored.
                        string name = FileASF.ReadName(fileStream, imageBlockInfo);

                        if (name == imageName)
                        {
                            byte[] buff = new byte[4];
                            fileStream.Read(buff, 0, 4);
                            uint imageSize = BitConverter.ToUInt32(buff, 0);
                            if (imageSize > fileStream.Length - fileStream.Position)
                            {
                                throw new Exception("Invalid ASF file format");
                            }
                            imageBuffer = new byte[imageSize];
                            fileStream.Read(imageBuffer, 0, imageBuffer.Length);

                            return;
                        }

                        // Jump to the container's end. Otherwise the next search would start
                        // inside this container's name and data and read them as an object header.
                        fileStream.Position = imageBlockInfo.Offset + imageBlockInfo.Size;
                    }
                    else
                    {
                        // No further image container exists, so imageBuffer is left null.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Reads an image container's name: a 2-byte length at offset 24, then that many UTF-8
        /// bytes. Position is left just past the name.
        /// </summary>
        private static string ReadName(System.IO.Stream asfFileStream, FileASF.ASFBlockInfo imageBlockInfo)
        {
            // имя считывае из открытого потока, файл поток закрывается внешней функцией 

            asfFileStream.Position = imageBlockInfo.Offset + 24;

            byte[] buff = new byte[2];
            asfFileStream.Read(buff, 0, 2);
            ushort nameSize = BitConverter.ToUInt16(buff, 0);

            buff = new byte[nameSize];
            asfFileStream.Read(buff, 0, buff.Length);

            return System.Text.Encoding.UTF8.GetString(buff, 0, buff.Length);
        }

        /// <summary>
        /// Stores image under imageName and replaces any image already saved under that name. The
        /// file is opened exclusively for the whole update. The container holds the GUID, 8-byte
        /// size, 2-byte name length, UTF-8 name, 4-byte image length and the image bytes. It is
        /// inserted right after the Data object, ahead of any images already there.
        /// </summary>
        public static void WriteImage(string imageName, Stream image, string asfFileName)
        {
            // imageName key
            // asfFileNAme full path string
            // imageBuffer image binary in where byte[]

            if (!File.Exists(asfFileName))
            {
                throw new FileNotFoundException();
            }

            using (FileStream fileStream = File.Open(asfFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                if (!FileASF.IsAsf(fileStream))
                {
                    throw new Exception("Invalid ASF file format");
                }

                // Deleting first means this method never leaves two containers with the same name.
                // ReadImage returns only the first match.
                TryDeleteImage(fileStream, imageName);

                MemoryStream imageTemp = new MemoryStream();

                    byte[] imgNameBuff = Encoding.UTF8.GetBytes(imageName);

                    // For example, the name "logo" (4 bytes) with a 1000-byte image gives 16 + 8 +
                    // 2 + 4 + 4 + 1000 = 1034.
                    ulong fullSize = 16 + 8 + 2 + 4 + (ulong)imgNameBuff.Length + (ulong)image.Length;

                    imageTemp.Write(AsfGuids.Calmeno_Image_Container.ToByteArray(), 0, 16);
                    imageTemp.Write(BitConverter.GetBytes(fullSize), 0, 8);

                    // The name length is stored in 16 bits and the image length in 32 bits. The
                    // name must therefore stay under 65536 bytes and the image under 4 GiB.
                    ushort strSize = (ushort)imgNameBuff.Length;
                    imageTemp.Write(BitConverter.GetBytes(strSize), 0, 2);
                    imageTemp.Write(imgNameBuff, 0, imgNameBuff.Length);

                    uint imgSize = (uint)image.Length;
                    imageTemp.Write(BitConverter.GetBytes(imgSize), 0, 4);
                    byte[] imgBuff = new byte[image.Length];
                    // The image is read from its start, whatever its current position.
                    image.Position = 0;
                    image.Read(imgBuff, 0, imgBuff.Length);
                    imageTemp.Write(imgBuff, 0, imgBuff.Length);

                // Rewind so the search walks top-level objects from the Header.
                fileStream.Position = 0;
                FileASF.ASFBlockInfo dataBlockInfo = GetNextBlock(fileStream, AsfGuids.ASF_Data_Object);


                long imageOffset = dataBlockInfo.Offset + dataBlockInfo.Size;

                // An old size of 0 means insert: everything after the Data object moves back by
                // the container's size.
                FileASF.WriteBlock(fileStream, imageOffset, imageTemp, 0);




            }


        }

        /// <summary>
        /// Removes the first image container whose name equals imageName and returns true,
        /// resetting Position to 0. Returns false when nothing matches, leaving Position wherever
        /// the scan stopped.
        /// </summary>
        private static bool TryDeleteImage(System.IO.Stream asfFileStream, string imageName)
        {
            try
            {
                asfFileStream.Position = 0;

                while (asfFileStream.Position < asfFileStream.Length)
                {
                    FileASF.ASFBlockInfo imageBlockInfo = FileASF.GetNextBlock(asfFileStream, AsfGuids.Calmeno_Image_Container);

                    if (imageBlockInfo != null)
                    {
                        string name = FileASF.ReadName(asfFileStream, imageBlockInfo);

                        if (imageName == name)
                        {
                            DeleteBlock(asfFileStream, imageBlockInfo);
                            asfFileStream.Position = 0;
                            return true;
                        }

                        asfFileStream.Position = imageBlockInfo.Offset + imageBlockInfo.Size;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return false;
        }

        /// <summary>
        /// Replaces the oldBlockSize bytes at blockOffset with all of block and moves the following
        /// bytes to sit right after it; an old size of 0 inserts. For example, take a 1000-byte
        /// file with an old block of 100 bytes at 600 and a new block of 150. The 300-byte tail
        /// from 700 is saved, the file is set to 1050 bytes, the block is written at 600 and the
        /// tail at 750.
        /// </summary>
        private static void WriteBlock(System.IO.Stream asfFileStream, long blockOffset, Stream block, long oldBlockSize)
        {
            long end = blockOffset + oldBlockSize;
            // The tail must be read before SetLength, which cuts it off when the file shrinks.
            byte[] endBuff = GetEndOfFile(asfFileStream, end);

            long newLength = blockOffset + block.Length + endBuff.Length;

            asfFileStream.SetLength(newLength);

            byte[] buff = new byte[block.Length];
            block.Position = 0;
            block.Read(buff, 0, buff.Length);
            asfFileStream.Position = blockOffset;
            asfFileStream.Write(buff, 0, buff.Length);

            // Writing continues from the block's end, so the tail lands directly after it.
            asfFileStream.Write(endBuff, 0, endBuff.Length);

        }
        /// <summary>
        /// Copies every byte from offset to the end into memory. An offset equal to the length
        /// gives an empty array.
        /// </summary>
        private static byte[] GetEndOfFile(System.IO.Stream asfFileStream, long offset)
        {
            byte[] buffEnd = new byte[asfFileStream.Length - offset];
            asfFileStream.Position = offset;
            asfFileStream.Read(buffEnd, 0, buffEnd.Length);

            return buffEnd;
        }

        /// <summary>
        /// Removes a block by moving the bytes after it down to its offset. For example, a
        /// 1000-byte file with a 100-byte block at 600 keeps the 300-byte tail, shrinks to 900
        /// bytes and writes the tail at 600.
        /// </summary>
        private static void DeleteBlock(System.IO.Stream asfFileStream, FileASF.ASFBlockInfo blockInfo)
        {
            // Saved before SetLength truncates the file.
            byte[] buffEnd = GetEndOfFile(asfFileStream, blockInfo.Offset + blockInfo.Size);

            long newLength = asfFileStream.Length - blockInfo.Size;

            asfFileStream.SetLength(newLength);
            asfFileStream.Position = blockInfo.Offset;
            asfFileStream.Write(buffEnd, 0, buffEnd.Length);

        }

        /// <summary>
        /// Walks objects from the current position, using each object's size to jump to the next.
        /// Returns the offset and size of the first object whose GUID equals objectID, or null. The
        /// scan also returns null on a header shorter than 24 bytes or a size below 24, which keeps
        /// a zero size from looping forever. On a match, Position is left just after that object's
        /// 24-byte header.
        /// </summary>
        private static ASFBlockInfo GetNextBlock(System.IO.Stream asfFileStream, Guid objectID)
        {
            long start = asfFileStream.Position;
            byte[] buff = new byte[24];
            byte[] guidBuff = new byte[16];
            FileASF.ASFBlockInfo blockInfo = new FileASF.ASFBlockInfo();

            while (start < asfFileStream.Length)
            {
                asfFileStream.Position = start;
                if (asfFileStream.Read(buff, 0, 24) < 24)
                {
                    break;
                }
                Array.Copy(buff, guidBuff, 16);

                Guid guid = new Guid(guidBuff);

                blockInfo.Size = BitConverter.ToInt64(buff, 16);
                if (blockInfo.Size < 24)
                {
                    break;
                }
                // Offset is where the GUID starts. start moves on before the GUID test, so
                // non-matching objects are skipped over whole.
                blockInfo.Offset = start;
                start += blockInfo.Size;

                if (guid == objectID)
                {
                    return blockInfo;
                }
            }

            return null;

        }

        /// <summary>
        /// Offset is the stream position of an object's GUID. Size is its stored total size
        /// including the 24-byte header, so Offset + Size is where the next object begins. A new
        /// instance has both set to 0.
        /// </summary>
        private class ASFBlockInfo
        {
            private long offset;

            public long Offset
            {
                get { return offset; }
                set { offset = value; }
            }
            private long size;

            public long Size
            {
                get { return size; }
                set { size = value; }
            }




        }

    }
}
