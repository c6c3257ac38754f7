/*
 * Sends one Modbus request over a serial stream and gathers the reply into a reused buffer, then
 * hands the trimmed bytes to a factory that builds the response message. SendMessage sets timeouts
 * by request kind, writes the frame and reads a 4-byte header. It then uses the function code and
 * length fields in that header to pick how many more bytes to read, or, for replies of unknown
 * length, reads byte by byte until a trailing CRC matches. The buffer and running byte count are
 * shared instance state across the read helpers, so two exchanges running at once would interleave
 * them. After each exchange on a non-USB link, a busy-wait enforces the inter-frame silence.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Drives.Generation3;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.Modbus.Commands;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications.Helpers
{
	class ModbusProtocol
	{
		#region Data

		/// <summary>
		/// Marks a reply whose remaining length can't be derived from the header; SendMessage then
		/// switches to the CRC-driven Read overload.
		/// </summary>
		internal const int UnknownLength = int.MinValue;

		private readonly ModbusFactory _factory = new ModbusFactory();

		/// <summary>
		/// Holds the whole reply of the current exchange; Read(count) refuses to fill past its end.
		/// </summary>
		private byte[] _buffer = new byte[Gen3DriveMaster.MaxResponseSize];

		private ISerialStream? _connectionSerialPort;
		private Crc16 _crc16 = new Crc16();

		/// <summary>
		/// Bytes of the current reply held in _buffer. It is reset per send and advanced by both
		/// Read overloads, so header and body land contiguously.
		/// </summary>
		private int _totalNumBytesRead;

		#endregion

		#region Public functions

		public void UpdateStream(ISerialStream? connectionStream)
		{
			_connectionSerialPort = connectionStream;
		}

		public async Task<ModbusMessageReceive> SendMessage(ModbusMessageSend modbusMessageToWrite)
		{
			if (_buffer.Length != Gen3DriveMaster.MaxResponseSize)
			{
				_buffer = new byte[Gen3DriveMaster.MaxResponseSize];
			}

			// Must run first, since both the write and Read(count) use the ReadTimeout and
			// WriteTimeout values it sets.
			ConfigureTimeouts(modbusMessageToWrite);

			var msg = modbusMessageToWrite.Build(_crc16);
			try
			{
				if (_connectionSerialPort == null)
				{
					throw new InvalidOperationException("Serial port not open");
				}

                if (!_connectionSerialPort.IsOpen)
                {
					throw new InvalidOperationException("Serial port not open");
                }

				// Drops stale bytes in both directions so the header read starts at this request's
				// reply.
				ClearBuffers();

				_totalNumBytesRead = 0;

				await Write(msg)
					.ConfigureAwait(false);
				
				// The header holds the address, the function code and the bytes the length logic
				// inspects: byte 2 for byte-count replies, bytes 2 and 3 for Elrivia.
				await Read(4)
					.ConfigureAwait(false);

				// For ReadHoldingRegisters with byte count 4, this returns 5, so the total is 4 +
				// 5 = 9 bytes: address, code, count, four data bytes and a two-byte CRC.
				var count = GetByteCount(modbusMessageToWrite.FunctionCode);
				if (count == UnknownLength)
				{
					await Read().ConfigureAwait(false);
				}
				else
				{
					await Read(count)
						.ConfigureAwait(false);
				}

				// trim incoming message to size
				var finalMsg = new byte[_totalNumBytesRead];
				// Only the bytes actually received are passed on, not the full buffer.
				Array.Copy(_buffer, finalMsg, _totalNumBytesRead);

				return _factory.BuildModbusMessage(finalMsg);
			}
			catch(System.IO.FileNotFoundException)
			{
				throw new LostConnectionException("Cannot open serial port");
			}
			catch (System.IO.IOException e)
            {
				BelsaBexCommunicationsLogger.LogError(e, "Serial port IO missing");
				throw;
            }
			catch (ChecksumException)
			{
				// Holds the caller for one read timeout before the checksum error propagates.
				await Task.Delay(TimeSpan.FromMilliseconds(_connectionSerialPort!.ReadTimeout)).ConfigureAwait(false);
				throw;
			}
			finally
			{
				// Runs after success and failure alike; USB links skip the silent period.
				if (!_connectionSerialPort!.IsUsb)
				{
					ApplyModbusSilentPeriod();
				}
			}
		}

		private void ApplyModbusSilentPeriod()
		{
			double delayMs = CalculateInterFrameDelayMs();
			if (delayMs > 0)
			{
				// Spins the calling thread for the whole delay instead of yielding it.
				Stopwatch sw = Stopwatch.StartNew();
				TimeSpan elapsed;
				do
				{
					elapsed = sw.Elapsed;
				} while (elapsed.TotalMilliseconds < delayMs);

				sw.Stop();
			}
		}

        private void ClearBuffers()
        {
			_connectionSerialPort!.DiscardInBuffer();
            _connectionSerialPort.DiscardOutBuffer();
        }

        private void ConfigureTimeouts(ModbusMessageSend modbusMessageToWrite)
		{
			int timeout;

			if (modbusMessageToWrite is Fc51OptibusWrapperSend wrapperSend)
			{
				if (wrapperSend.MessageSent.Data is IPing)
				{
					// ping timeout is shortened to avoid long waits
					timeout = 100;
				}
				else if (wrapperSend.MessageSent.Data is Cmd23FileWriteSend)
				{
					// drive takes a long time to respond to a file write sometimes, inclding writing to EEPROM
					timeout = 2000;
				}
				else
				{
					timeout = 500;
				}
			}
			else
			{
				timeout = 1000;
			}

			_connectionSerialPort!.ReadTimeout = timeout;
			_connectionSerialPort.WriteTimeout = timeout;
		}

        #endregion

        #region Reading & Writing

		/// <summary>
		/// Calculates the inter-frame delay in milliseconds between messages based on the serial port baud rate. If the baud rate is above 19200 the fixed inter-frame delay of the connection is used. Otherwise, the delay is calculated based on the baud rate and 3.5 character times.
		/// </summary>
        private double CalculateInterFrameDelayMs()
		{
			if (_connectionSerialPort == null || _connectionSerialPort.BaudRate > 19200)
			{
				return CommsConnection.ModbusInterFrameDelay;
			}
			// At 9600 baud this gives 38.5 / 9600 * 1000 ≈ 4.01 ms; at 19200 it gives about 2.0
			// ms.
			var characterTimeMs = (3.5 * 11) / _connectionSerialPort.BaudRate * 1000.0; // assuming 11 bits per character (start bit + data bits + parity bit + stop bits)

			return characterTimeMs;
		}

		private async Task Write(byte[] msg)
		{
			using var writeCts = new CancellationTokenSource(TimeSpan.FromSeconds(1));
			await _connectionSerialPort!.WriteAsync(msg, 0, msg.Length, writeCts.Token);
		}

		private async Task Read(int count)
		{
			// Rejects a count that would overrun the buffer past the bytes already held.
			if (count > _buffer.Length - _totalNumBytesRead)
			{
				throw new InvalidOperationException("Not enough space in the buffer");
			}

			// From here, count is the absolute buffer length to reach, not the number of bytes
			// still needed.
			count += _totalNumBytesRead;

			// When ReadTimeout milliseconds pass, the callback discards pending input as the token
			// cancels.
			using (var cts = new CancellationTokenSource(_connectionSerialPort!.ReadTimeout))
			using (cts.Token.Register(() =>
			{
				_connectionSerialPort.DiscardInBuffer();
			}))
			{
				do
				{
					try
					{
						var tbr = _totalNumBytesRead;
						var numBytesRead = await _connectionSerialPort.ReadAsync(_buffer, _totalNumBytesRead, count - _totalNumBytesRead, cts.Token).ConfigureAwait(false);

						_totalNumBytesRead = tbr + numBytesRead;
					}
					catch (InvalidOperationException)
					{
						throw new LostConnectionException("Connection is lost");
					}
					catch (Exception) // timeouts
					{
						// Any other failure, including cancellation, ends the loop with whatever
						// partial data was read; a short frame is only caught later when the
						// message is built.
						break;
					}
				} while (!cts.Token.IsCancellationRequested && _totalNumBytesRead != count);
			}

			// The byte total is cumulative, so after the header has arrived this throws only if
			// the header read itself got nothing.
			if(count > 0 && _totalNumBytesRead == 0)
			{				
				throw new NoResponseException();
			}
		}

		private async Task Read()
        {
			// The whole unknown-length read gets a fixed 25 ms budget, whatever ReadTimeout is.
			using var cts = new CancellationTokenSource(25);
			using (cts.Token.Register(() =>
			{
				_connectionSerialPort!.DiscardInBuffer();
			}))
			{
				bool continueReading = true;
				do
				{
					try
					{
						var tbr = _totalNumBytesRead;
						var numBytesRead = await _connectionSerialPort!.ReadAsync(_buffer, _totalNumBytesRead, 1, cts.Token).ConfigureAwait(false);

						_totalNumBytesRead = tbr + numBytesRead;

						// The check needs at least five bytes: the two CRC bytes plus data to
						// hash.
						if (_totalNumBytesRead > 4)
						{
							// Hashes every byte except the last two and checks whether those last
							// two equal the CRC, high byte first; a match ends the read.
							_crc16.Append(_buffer.Take(_totalNumBytesRead - 2).ToArray());

							var crc = _crc16.GetHashAndReset();

							var byte1 = (byte)((crc & 0xFF00) >> 8);
							var byte2 = (byte)crc & 0xFF;

							var crcMatches1 = _buffer[_totalNumBytesRead - 2] == byte1;
							var crcMatches2 = _buffer[_totalNumBytesRead - 1] == byte2;

							if (crcMatches1 )
							{
								if (crcMatches2)
								{
									continueReading = false;
								}
								else
                                {
									// waiting for incoming byte
                                }
							}
							else
                            {
								// waiting for incoming byte
							}
						}
						else
                        {
							// waiting for incoming byte
						}
					}
					catch
					{
						// Any exception, including the 25 ms cancellation, stops reading and keeps
						// the bytes gathered so far.
						continueReading = false;
					}
				} while (continueReading);
			}

			if (_totalNumBytesRead == 0)
			{
				throw new NoResponseException();
			}
		}

		#endregion

		#region Helping functions

		private int GetByteCount(ModbusFunctionCode expectedFunctionCode)
		{
			// An ASCII reply is treated as a generation mismatch rather than parsed as Modbus.
			if (OptibusUtilities.IsAscii(_buffer, _totalNumBytesRead))
			{
				throw new GenerationMisMatchException(3, 2);
			}

			// An exception reply has just one more byte after the header, the exception code,
			// giving 5 bytes in all.
			if (IsFunctionCodeError(_buffer[1]))
			{
				return 1 /* error code */;
			}

            var functionCode = (ModbusFunctionCode)_buffer[1];

			// A different, non-error function code is also reported as a generation mismatch.
			if (expectedFunctionCode != functionCode)
            {
				throw new GenerationMisMatchException(3, 2);
			}

			return GetBytesToReadCountFromFunctionCode(expectedFunctionCode, _buffer);
		}

		internal static int GetBytesToReadCountFromFunctionCode(ModbusFunctionCode functionCode, byte[] buffer)
		{
			int countLeft;
			switch (functionCode)
			{
				case ModbusFunctionCode.ReadCoils:
				case ModbusFunctionCode.ReadDiscreteInputs:
				case ModbusFunctionCode.ReadHoldingRegisters:
				case ModbusFunctionCode.ReadInputRegister:
				case ModbusFunctionCode.CommEventLog:
					// The byte count at index 2 covers the data; one extra byte is added because
					// the header has already consumed the first data byte, and the CRC's two bytes
					// complete the total.
					countLeft = buffer[2] + 1 /* 1 byte for number of bytes */;
					break;
				case ModbusFunctionCode.WriteSingleCoil:
				case ModbusFunctionCode.WriteSingleRegister:
				case ModbusFunctionCode.Diagnostics:
				case ModbusFunctionCode.CommEventCounter:
				case ModbusFunctionCode.WriteMultipleCoils:
				case ModbusFunctionCode.WriteMultipleRegisters:
					// Echo replies are 8 bytes, so 4 follow the header.
					countLeft = 4;
					break;
				case ModbusFunctionCode.ReadExceptionStatus:
					countLeft = 1;
					break;
				case ModbusFunctionCode.ReadDeviceIdentification:
					countLeft = UnknownLength;
					break;
				case ModbusFunctionCode.Elrivia:
					// The length is a big-endian 16-bit value; bytes 0x01 and 0x10 give 256 + 16 =
					// 272.
					countLeft = (buffer[2] << 8) + buffer[3];
					break;
				default:
					throw new NotSupportedException($"Function code: {functionCode:x2}");
			}
			return countLeft;
		}

		public static bool IsFunctionCodeError(byte functionCode)
		{
			// The high bit marks an exception reply, so 0x83 yields true and 0x03 false.
			return (functionCode & 0x80) > 0;
		}

		#endregion
	}
}
