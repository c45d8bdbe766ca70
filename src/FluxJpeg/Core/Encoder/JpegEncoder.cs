/*
 * Writes an image as a baseline JPEG stream: Encode emits SOI and the headers through
 * WriteHeaders, then the entropy-coded 8x8 blocks through WriteCompressedData, then EOI.
 * Quantization tables come from the DCT object built from the quality value, and Huffman tables
 * from the HuffmanEncoder; the same two objects also code the blocks, so the headers match the
 * data. Encode must run first, because it creates the progress-argument object that
 * WriteCompressedData updates on each block row. Each header array carries its own length at bytes
 * 2 and 3, high byte first, and WriteMarkerData reads that length to know how many bytes to write.
 */
using System;
using FluxJpeg.Core;

namespace FluxJpeg.Core.Encoder
{

    using System.IO;
	
    /** Encapsulates the Jpeg Encoding functionality. 
    */
    public class JpegEncoder {

        // instance variables
        JpegEncodeProgressChangedArgs _progressChangedArgs;
        /// <summary>
        /// Source image together with the sampling factors, block counts, precision, JFIF flag and
        /// extra header segments that are written out.
        /// </summary>
        DecodedJpeg _decodedJpeg;
        Stream _outStream;
        /// <summary>
        /// Supplies the DHT table bytes and entropy-codes every quantized block, so header and data
        /// writing share it.
        /// </summary>
        HuffmanEncoder _huffmanEncoder;
        /// <summary>
        /// Built from the quality value; it supplies the two quantization tables written in DQT and
        /// performs the forward DCT and quantization of each block.
        /// </summary>
        DCT _dct;
        int _height;
        int _width;
             
        /// <summary>
        /// Creates a new instance of JpegEncoder
        /// </summary>
        /// <param name="image">Image to be encoded.</param>
        /// <param name="quality">Quality to use for encoding - bounded by 0..100(max).</param>
        /// <param name="outStream">The destination stream for the encoded jpg.</param>
        public JpegEncoder(Image image, int quality, Stream outStream) :
            this(new DecodedJpeg(image), quality, outStream) { }

        /// <summary>
        /// Creates a new instance of JpegEncoder.
        /// </summary>
        /// <param name="decodedJpeg">
        /// The image that represents a decoded Jpeg
        /// </param>
        /// <param name="quality">Quality to use for encoding - bounded by 0..100(max).</param>
        /// <param name="outStream">The destination stream for the encoded jpg.</param>
        public JpegEncoder(DecodedJpeg decodedJpeg, int quality, Stream outStream) {
            this._decodedJpeg = decodedJpeg;
            Image img;
            img=_decodedJpeg.Image.ChangeColorSpace(ColorSpace.YCbCr);
            this._quality = quality;
            this._height = _decodedJpeg.Image.Height;
            this._width = _decodedJpeg.Image.Width;
            this._outStream = outStream;
            // The DCT reads this._quality, so it has to be created after _quality is assigned
            // above.
            this._dct = new DCT(this._quality);
            this._huffmanEncoder = new HuffmanEncoder(null);
        }

        // Component identifiers.
        private static readonly int[] _componentIds = new int[] { 1, 2, 3 };

        // Sampling factors.
        private static readonly int[] _horizontalSamplingFactors = new int[] { 1, 1, 1 };
        private static readonly int[] _verticalSamplingFactors = new int[] { 1, 1, 1 };

        // Quantization tables used for each of the 3 components.
        private static readonly int[] _qTableNumbers = new int[] { 0, 1, 1 };

        // DC Huffman tables used for each of the 3 components.
        private static readonly int[] _dcHuffTableNumbers = new int[] { 0, 1, 1 };

        // AC Huffman tables used for each of the 3 components. 
        private static readonly int[] _acHuffTableNumbers = new int[] { 0, 1, 1 };

        private const int _jpegNaturalOrder = 0;
        /// <summary>
        /// Written as Se in the SOS header, so the single scan covers coefficient indexes 0 to 63.
        /// </summary>
        private const int _spectralSelectionEnd = 63;
        private const int _naturalOrder = 0;
        private const int _earlyEOB = 0;
        private int _quality;

        /// <summary>Event raised when encoding progress changes.</summary>
        public event EventHandler<JpegEncodeProgressChangedArgs> EncodeProgressChanged;

        /// <summary>
        /// Performs encoding of 8x8 blocks into the destination stream.
        /// </summary>
        public void Encode() {
            // Created here because WriteCompressedData writes progress into it; calling
            // WriteCompressedData before Encode would find it null.
            _progressChangedArgs = new JpegEncodeProgressChangedArgs();

            WriteHeaders();
            WriteCompressedData(_outStream);
            // EOI marker closes the stream after the scan data.
            WriteMarker(new byte[] { 0xff, 0xd9 });

            // Row progress inside WriteCompressedData stays below 1, so completion is reported
            // here.
            _progressChangedArgs.EncodeProgress = 1.0;
            if(EncodeProgressChanged != null)
                EncodeProgressChanged(this, _progressChangedArgs);
            _outStream.Flush();
        }

        // Writes the Jpeg Headers.
        internal void WriteHeaders() {            
            // SOI marker has to be the first two bytes of the file.
            byte[] jpegFileStart = new byte[] { 0xff, 0xd8 };
            WriteMarker(jpegFileStart);

            // A 16-byte APP0 JFIF segment (18 bytes with the marker) is added only when the source
            // has no JFIF data.
            if(!_decodedJpeg.HasJFIF) {
                byte[] marker = new byte[] { 0xff, 0xe0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 0x01, 0x00,
                                         0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x00};
                WriteMarkerData(marker);
            }
            BEWriter temp_writer = new BEWriter(_outStream);

            // Each stored segment is rewritten as 0xFF, its marker byte, a two-byte length that
            // counts itself plus the data (10 data bytes give 12), then the data.
            foreach(JpegHeader headerItem in _decodedJpeg.MetaHeaders) {
                temp_writer.Write((byte)0xff);
                temp_writer.Write(headerItem.Marker);
                temp_writer.Write((short)(headerItem.Data.Length + 2));
                temp_writer.Write(headerItem.Data);
            }

            // Implemented only baseline compression.
            byte[] quantTables = new byte[134];
            // DQT segment: 0x84 = 132 = 2 length bytes + 2 tables of (1 id byte + 64 values);
            // adding the 2 marker bytes gives the 134-byte array.
            quantTables[0] = 0xff;
            quantTables[1] = 0xdb;
            quantTables[2] = 0x00;
            quantTables[3] = 0x84;
            int cur = 4;
            for(int i = 0; i < 2; ++i) {
                // Id byte: a high nibble of 0 marks 8-bit values, and the low nibble is table
                // number i.
                quantTables[cur++] = (byte)i;
                int[] qt = _dct.quantum[i];
                for(int j = 0; j < 64; ++j) {
                    // Values are taken in the order given by QuantIndex.unzigzag and cast to
                    // bytes, so each must fit in 0..255.
                    quantTables[cur++] = (byte)qt[QuantIndex.unzigzag[j]];
                }
            }
            WriteMarkerData(quantTables);

            // SOF0 baseline frame header: 0x11 = 17 = 8 + 3 bytes for each of 3 components, plus 2
            // marker bytes gives 19.
            byte[] start_four = new byte[19];
            start_four[0] = 0xff;
            start_four[1] = 0xc0;
            start_four[2] = 0x00;
            start_four[3] = 0x11;
            start_four[4] = (byte)_decodedJpeg.Precision;
            int ax = 5;
            // Height and then width, two bytes each with the high byte first; a height of 480
            // gives 0x01, 0xE0.
            start_four[ax++] = (byte)(((_decodedJpeg.Image.Height) >> 8) & 0xff);
            start_four[ax++] = (byte)(((_decodedJpeg.Image.Height) >> 0) & 0xff);
            start_four[ax++] = (byte)(((_decodedJpeg.Image.Width) >> 8) & 0xff);
            start_four[ax++] = (byte)(((_decodedJpeg.Image.Width) >> 0) & 0xff);
            start_four[ax++] = (byte)_decodedJpeg.Image.ComponentCount;
            int px = 10;
            // start_four[9] is the component count just stored; each component gets its id and
            // then its sampling factors packed as H<<4 | V, so 1 and 1 give 0x11.
            for(int i = 0; i < start_four[9]; ++i) {
                start_four[px++] = (byte)_componentIds[i];
                start_four[px++] = (byte)((_decodedJpeg.HsampFactor[i] << 4) | _decodedJpeg.VsampFactor[i]);
                // The first component uses quantization table 0 and the others table 1, the two
                // tables written in DQT.
                start_four[px++] = (byte)_qTableNumbers[i];
            }
            WriteMarkerData(start_four);

            ax = 4;

            byte[] header_row;
            byte[] temp_buf, huff_header, three_forth, bl;
            int ihuff;
            int len;

            // Count of bytes already filled in the growing DHT array; it starts past the marker
            // and the two length bytes.
            int huff_offset = 4;

            // HUFF
            header_row = new byte[17];
            // bl starts as the marker plus two length bytes; each pass copies it into a larger
            // array with one more table appended, so all four tables end up in one DHT segment.
            bl = new byte[4];
            bl[0] = 0xff;
            bl[1] = 0xc4;
            for(int i = 0; i < 4; ++i) {
                len = 0;
                // Class/id byte for the four tables in order DC 0, AC 0, DC 1, AC 1; a high nibble
                // of 0 means DC and 1 means AC.
                byte tmpDataBuffer = i == 0 ? (byte)0 : (i == 1 ? (byte)0x10 : (i == 2 ? (byte)0x01 : (byte)0x11));
                // ax - huff_offset restarts at 0 on each pass because huff_offset is set to ax at
                // the end of the previous pass, so header_row is refilled from its start.
                header_row[ax++ - huff_offset] = tmpDataBuffer;
                for(int j = 0; j < 16; ++j) {
                    ihuff = _huffmanEncoder.Entries[i][j];
                    header_row[ax++ - huff_offset] = (byte)ihuff;
                    // The 16 count bytes are summed to get the number of symbol bytes that follow
                    // for this table.
                    len += ihuff;
                }

                int temp_start_ax;
                temp_start_ax = ax;

                temp_buf = new byte[len];
                for(int j = 0; j < len; ++j) {
                    temp_buf[ax++ - temp_start_ax] = (byte)_huffmanEncoder.Values[i][j];
                }

                // Sized for the previous content, the 17-byte header row and the len symbols,
                // which together equal ax at this point.
                three_forth = new byte[ax];
                Array.Copy(bl, 0, three_forth, 0, huff_offset);
                Array.Copy(header_row, 0, three_forth, huff_offset, 17);

                Array.Copy(temp_buf, 0, three_forth, huff_offset + 17, len);
                bl = three_forth;
                huff_offset = ax;
            }
            // ax is now the whole DHT size including the marker; the length field leaves out the 2
            // marker bytes, which WriteMarkerData adds back.
            bl[2] = (byte)(((ax - 2) >> 8) & 0xff);
            bl[3] = (byte)(((ax - 2) >> 0) & 0xff);

            WriteMarkerData(bl);
            // HUFF FINISH
            huff_header = new byte[14];
            // SOS header: 0x0c = 12 = 6 + 2 bytes for each of 3 components.
            huff_header[0] = 0xff;
            huff_header[1] = 0xda;
            huff_header[2] = 0x00;
            huff_header[3] = 0x0c;
            huff_header[4] = (byte)_decodedJpeg.Image.ComponentCount;
            ax = 5;
            for(int i = 0; i < huff_header[4]; ++i) {
                huff_header[ax++] = (byte)_componentIds[i];
                // DC table number goes in the high nibble and AC table in the low one, giving 0x00
                // for the first component and 0x11 for the others.
                huff_header[ax++] = (byte)((_dcHuffTableNumbers[i] << 4) | _acHuffTableNumbers[i]);
            }
            // Ss = 0, Se = 63 and Ah/Al = 0 make a single sequential scan over all coefficients.
            huff_header[ax++] = 0x00;
            huff_header[ax++] = _spectralSelectionEnd;
            huff_header[ax++] = 0x00;

            WriteMarkerData(huff_header);
        }
        internal void WriteCompressedData(Stream stream) {
            int h, v, xi, yi, k, kj;
            int xOffset, yOffset;
            byte[,] imageComponents = null;
            float[,] imageDataMatrix = new float[8, 8];
            float[,] DCTMatrix = new float[8, 8];
            int[] jpegBlock = new int[64]; // jpeg DCT block matrix...
            // Previous DC value per component, starting at 0; it is handed to the Huffman encoder
            // with each block so DC is coded against the prior block of the same component.
            int[] lastDCCoeff = new int[_decodedJpeg.Image.ComponentCount];

            // Rounds up to a multiple of 8: a width of 100 gives floor(12.5) + 1 = 13, times 8 =
            // 104, while 96 stays 96.
            int fdct_width = (_width % 8 == 0) ? _width : (((int)Math.Floor(_width / 8.0) + 1) * 8);
            int fdct_height = (_height % 8 == 0) ? _height : (((int)Math.Floor(_height / 8.0) + 1) * 8);

            // Calculate number of blocks needed, factoring sub sampling
            for(int i = 0; i < _decodedJpeg.Image.ComponentCount; ++i) {
                // The bounds become the smallest of the padded size and every component's
                // BlockWidth/BlockHeight; xi and yi then step 8 pixels per unit.
                fdct_width = Math.Min(fdct_width, _decodedJpeg.BlockWidth[i]);
                fdct_height = Math.Min(fdct_height, _decodedJpeg.BlockHeight[i]);
            }
            
            for(yi = 0; yi < fdct_height; ++yi) {
                // Reported once per block row as yi / fdct_height, so the value stays below 1
                // inside this loop.
                _progressChangedArgs.EncodeProgress = ((double)yi / fdct_height);
                if(EncodeProgressChanged != null)
                    EncodeProgressChanged(this, _progressChangedArgs);
                for(xi = 0; xi < fdct_width; ++xi) {
                    xOffset = xi * 8;
                    yOffset = yi * 8;

                    for(int i = 0; i < _decodedJpeg.Image.ComponentCount; ++i) {
                        imageComponents = _decodedJpeg.Image.Raster[i];
                        // Each component contributes HsampFactor x VsampFactor blocks at this
                        // position, shifted by 8 pixels per step.
                        for(v = 0; v < _decodedJpeg.VsampFactor[i]; ++v) {
                            for(h = 0; h < _decodedJpeg.HsampFactor[i]; ++h) {
                                k = h * 8;
                                kj = v * 8;

                                for(int k1 = 0; k1 < 8; ++k1) {
                                    int y = yOffset + kj + k1;
                                    // Pixels past the bottom or right edge are not read, so raster
                                    // indexing stays inside the image.
                                    if(y >= _height) {
                                        break;
                                    }
                                    for(int k2 = 0; k2 < 8; ++k2) {
                                        int x = xOffset + k + k2;
                                        if(x >= _width) {
                                            break;
                                        }
                                        // The raster is indexed column first, as [x, y].
                                        imageDataMatrix[k1, k2] = imageComponents[x, y];
                                    }
                                }
                                // Forward DCT, then quantization with the component's table into a
                                // 64-entry block whose entry 0 is used as the DC value.
                                DCTMatrix = _dct.FDCT(imageDataMatrix);
                                jpegBlock = _dct.quantumzigzag(DCTMatrix, _qTableNumbers[i]);
                                _huffmanEncoder.EncodeValue(stream, jpegBlock, lastDCCoeff[i], _dcHuffTableNumbers[i], _acHuffTableNumbers[i]);
                                // Stored after encoding so the next block of this component is
                                // coded against this one.
                                lastDCCoeff[i] = jpegBlock[0];
                            }
                        }
                    }
                }
            }
            // Writes out any bits the encoder still holds before EOI is appended.
            _huffmanEncoder.FlushBits(stream);
        }

        private void WriteMarker(byte[] data) {
            // Writes exactly the two marker bytes.
            _outStream.Write(data, 0, 2);
        }
        
        // Helper funciton.
        private void WriteMarkerData(byte[] data) {
            // Reads the length at bytes 2 and 3, high byte first, and adds 2 for the marker; a
            // length of 0x0084 writes 134 bytes, so the array must hold at least that many.
            int len = ((data[2] & 0xff) << 8) + (data[3] & 0xff) + 2;
            _outStream.Write(data, 0, len);
        }
    }
}
