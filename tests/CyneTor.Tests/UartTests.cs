/*
 * Exercises UART against a linked pair of serial ports. One side is opened through UART, and the
 * other is read or written directly with SerialPort to see what crosses the line. Each test gets a
 * fresh UART and device port; the constructor opens the device side and empties its input, and
 * Dispose closes both.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace CyneTor.Tests
{
    /// <summary>
    /// Runs against the adapter's stand-in (stubs/adapter.sh), which exports ADAPTER_PORT and DEVICE_PORT.
    /// </summary>
    public class UartTests : IDisposable
    {
        private static readonly string AdapterPort = Environment.GetEnvironmentVariable("ADAPTER_PORT");
        private readonly UART uart = new UART();
        /// <summary>
        /// A read timeout of 2000 ms makes a missing byte fail the test instead of blocking it.
        /// </summary>
        private readonly SerialPort device = new SerialPort(Environment.GetEnvironmentVariable("DEVICE_PORT")) { ReadTimeout = 2000 };

        public UartTests()
        {
            device.Open();
            // Drops bytes left over from an earlier test.
            device.DiscardInBuffer();
        }

        public void Dispose()
        {
            if (uart.IsOpen) uart.DisConnectPort();
            device.Close();
        }

        [Fact]
        public void Write_with_frame_puts_the_frame_on_the_device_side()
        {
            Assert.True(uart.ConnectPort(115200, AdapterPort));
            uart.Write_with_frame(new byte[] { 0x01, 0x02 });
            byte[] frame = new byte[8];
            // Read may return fewer bytes than asked for, so the loop runs until all eight have
            // arrived.
            for (int count = 0; count < frame.Length;) count += device.Read(frame, count, frame.Length - count);
            // The two payload bytes come out as exactly this eight-byte frame.
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x00, 0x04, 0x01, 0x02, 0x01, 0x06 }, frame);
        }

        [Fact]
        public void Read_hands_the_device_bytes_to_read_callback_and_keeps_them()
        {
            var received = new List<byte>();
            // Set before connecting so that no early bytes are missed.
            uart.read_callback = bytes => received.AddRange(bytes);
            Assert.True(uart.ConnectPort(115200, AdapterPort));
            device.Write(new byte[] { 0x10, 0x20, 0x30 }, 0, 3);
            // Read is called directly here, as the window's Mono timer does, for up to about two
            // seconds.
            for (int tries = 0; received.Count < 3 && tries < 100; tries++)
            {
                Thread.Sleep(20);
                uart.Read();
            }
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, received);
            // Rx_buffer holds the same bytes that went to the callback.
            Assert.Equal(received, uart.Rx_buffer);
        }

        [Fact]
        public void ConnectPort_returns_false_for_a_missing_or_empty_port()
        {
            // A port name with no device behind it and an empty name both fail, and neither leaves
            // the port open.
            Assert.False(uart.ConnectPort(115200, AdapterPort + ".missing"));
            Assert.False(uart.ConnectPort(115200, ""));
            Assert.False(uart.IsOpen);
        }

        [Fact]
        public void ConnectPort_on_an_open_port_closes_it_and_returns_false()
        {
            Assert.True(uart.ConnectPort(115200, AdapterPort));
            // Connecting an already open port closes it, which is why the window checks IsOpen
            // before connecting.
            Assert.False(uart.ConnectPort(115200, AdapterPort));
            Assert.False(uart.IsOpen);
        }

        [Fact]
        public void Write_on_a_closed_port_sends_and_records_nothing()
        {
            // Writing while the port is closed records nothing in the transmit count.
            uart.Write(new byte[] { 0x01 });
            Assert.Equal(0, uart.Tx_buffer_count);
            // Waits 200 ms so that any stray byte would have reached the device side.
            Thread.Sleep(200);
            Assert.Equal(0, device.BytesToRead);
        }
    }
}
