/*
 * Parses the short ASCII frames exchanged with the SPOX light-source selector into a lamp, a
 * command and, for byte input, a four-digit alarm threshold. In both overloads the first character
 * selects the lamp and the second the command. The static string overload stops there. The
 * instance byte overload also reads the threshold and locates the closing LF, writing into the
 * object it is called on. Both reject input shorter than four characters.
 */
using System;
using MilaVio.Common.Com;

namespace MilaVio.Device.LightSourceSelector.SPOX
{
    public class SpoxComFrame : IComFrame
    {
        /// <summary>
        /// Calib and Off are the values a frame holds until a parse writes these fields.
        /// </summary>
        public ESpoxLamp         Lamp           = ESpoxLamp.Calib;
        public ESpoxCommand      Command        = ESpoxCommand.Off;
        /// <summary>
        /// Only the byte overload fills this, from four ASCII digits after the command; the string
        /// overload leaves it at zero.
        /// </summary>
        public ushort            AlarmThreshold;

        public override string ToString()
        { return "Lamp:" + Enum.GetName(typeof (ESpoxLamp), Lamp) + " Command:" + Enum.GetName(typeof (ESpoxCommand), Command); }

        /// <summary>
        /// Always assigns a new frame, even when it returns false, so callers must check the result
        /// before using frame. Characters after the second are not examined, so no threshold or
        /// terminator is read here.
        /// </summary>
        public static bool Read(string text, out SpoxComFrame frame)
        {
            bool                    bReadSucceed = true;
            frame                                = new SpoxComFrame();
            if (text.Length < (4))
                return false;

            switch (text[0])
            {
                case '0':
                    frame.Lamp = ESpoxLamp.Both;
                    break;
                case '1':
                    frame.Lamp = ESpoxLamp.Calib;
                    break;
                case '2':
                    frame.Lamp = ESpoxLamp.Flat;
                    break;
                case 'X':
                    frame.Lamp = ESpoxLamp.Alarm;
                    break;
                // Both '0' and 'A' select ESpoxLamp.Both.
                case 'A':
                    frame.Lamp = ESpoxLamp.Both;
                    break;
                default:
                    bReadSucceed = false;
                    break;
            }
            // An unknown lamp character skips the command switch, and the method returns false.
            if (bReadSucceed)
            {
                switch (text[1])
                {
                    case '0':
                        frame.Command = ESpoxCommand.Off;
                        break;
                    case '1':
                        frame.Command = ESpoxCommand.On;
                        break;
                    case '?':
                        frame.Command = ESpoxCommand.Status;
                        break;
                    case 'X':
                        frame.Command = ESpoxCommand.Alarm;
                        break;
                    // 'A', 's' and 'n' all map to Threshold.
                    case 'A':
                        frame.Command = ESpoxCommand.Threshold;
                        break;
                    case 's':
                        frame.Command = ESpoxCommand.Threshold;
                        break;
                    case 'n':
                        frame.Command = ESpoxCommand.Threshold;
                        break;
                    
                    default:
                        bReadSucceed = false;
                        break;
                }
            }
            return bReadSucceed;
        }

        /// <summary>
        /// Reads one frame from the start of buffer into this object. On success frame_end_index is
        /// the index of the closing LF, so the frame spans frame_end_index + 1 bytes. Fields are
        /// written as they are parsed, so a false result can leave Lamp or Command already changed.
        /// </summary>
        public bool Read(byte[] buffer, int buffer_len, out int frame_end_index)
        {
            frame_end_index = 0;
            if(buffer_len < (4))
                return false;

            try
            {
                switch (buffer[0])
                {
                    case (byte)'0':
                        Lamp = ESpoxLamp.Both;
                        break;
                    case (byte)'1':
                        Lamp = ESpoxLamp.Calib;
                        break;
                    case (byte)'2':
                        Lamp = ESpoxLamp.Flat;
                        break;
                    case (byte)'X':
                        Lamp = ESpoxLamp.Alarm;
                        break;
                    case (byte)'A':
                        Lamp = ESpoxLamp.Both;
                        break;
                    default:
                        return false;
                }

                switch (buffer[1])
                {
                    case (byte)'0':
                        Command = ESpoxCommand.Off;
                        break;
                    case (byte)'1':
                        Command = ESpoxCommand.On;
                        break;
                    case (byte)'?':
                        Command = ESpoxCommand.Status;
                        break;
                    case (byte)'X':
                        Command = ESpoxCommand.Alarm;
                        break;
                    case (byte)'A':
                        Command = ESpoxCommand.Threshold;
                        break;
                    case (byte)'s':
                        Command = ESpoxCommand.Threshold;
                        break;
                    case (byte)'n':
                        Command = ESpoxCommand.Threshold;
                        break;
                    default:
                        break;
                }

                // Short form is lamp, command, CR, LF: for "01\r\n" the CR at index 2 sets the end
                // to 3, where the LF is found, so the call returns true with frame_end_index 3.
                if (buffer[2] == ASCII.CR)
                    frame_end_index = 3;
                else if(buffer_len >= 6)
                {
                    // Bytes 2 to 5 are decimal digits weighted 1000, 100, 10 and 1, so "XA1250"
                    // gives 1000 + 200 + 50 + 0 = 1250.
                    AlarmThreshold  = (ushort)((buffer[2] - 48) * 1000);
                    AlarmThreshold += (ushort)((buffer[3] - 48) *  100);
                    AlarmThreshold += (ushort)((buffer[4] - 48) *   10);
                    AlarmThreshold += (ushort)((buffer[5] - 48) *    1);
                    frame_end_index = 5;
                }
                // If the byte at the tentative end is not LF, the end moves one byte further;
                // after a threshold, an LF at index 6 moves it from 5 to 6 and succeeds.
                if (buffer[frame_end_index] != ASCII.LF)
                    frame_end_index += 1;
                // The bounds test keeps the LF check inside buffer_len; any exception raised above
                // is caught below and reported as false.
                return frame_end_index < buffer_len && buffer[frame_end_index] == ASCII.LF;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
