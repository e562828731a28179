/*
 * Checks the USIS library on the demo device definition read from YAML: property types and values,
 * order frames as semicolon-separated text with a checksum and newline, parsing frames back into
 * orders and replies, and applying them to the device model. It also covers device-side answer
 * frames, FITS keys, XML save and restore, and the error paths. Most tests start from LoadDemo,
 * which reads the file again, so each test gets its own fresh device. ReadFrame is the shared path
 * from text to a validated USIS_Frame, whose Segments feed the message parsers.
 */
using System.Text;
using System.Xml;
using USIS;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;
using Xunit;

namespace USIS.Tests;

public class UsisTests
{
    // A plain device definition with one property of each data type (002_USIS/Templates/USIS_Demo.yaml, copied to Templates/).
    static USIS_Device LoadDemo()
    {
        // ReadDevice_Yaml reports success and yields an array; Assert.Single also fails the test
        // if the file defines more than one device.
        Assert.True(USIS_Device.ReadDevice_Yaml(Path.Combine(AppContext.BaseDirectory, "Templates", "USIS_Demo.yaml"), out USIS_Device[] devices));
        return Assert.Single(devices);
    }

    static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    static USIS_Frame ReadFrame(string text)
    {
        byte[] buffer = Ascii(text);
        int index = 0;
        // Read parses from index and advances it; its result tells whether a frame was taken from
        // the buffer, and valid tells whether that frame passed its checks, so this helper accepts
        // only frames that pass both.
        Assert.True(USIS_Frame.Read(buffer, buffer.Length, ref index, out USIS_Frame frame, out bool valid));
        Assert.True(valid);
        return frame;
    }

    [Fact]
    public void Yaml_LoadsOnePropertyOfEachType()
    {
        USIS_Device device = LoadDemo();
        Assert.Equal("USIS Demo", device.Name);
        Assert.Equal(30, device.CommandTimeout_s);

        var exptime = Assert.IsType<USIS_Value>(device.Properties["EXPTIME"]);
        Assert.Equal((1.0, 0.0, 3600.0, "s", "EXPTIME"), (exptime.Value, exptime.Min, exptime.Max, exptime.Unit, exptime.UsisName));
        Assert.True(exptime.ParameterUsage.Contains(EUSIS_Usage.acquisition));
        Assert.False(Assert.IsType<USIS_Switch>(device.Properties["LAMP"]).State);
        Assert.Equal("", Assert.IsType<USIS_Text>(device.Properties["OBSERVER"]).Text);
        var filter = Assert.IsType<USIS_Enumerator>(device.Properties["FILTER"]);
        Assert.Equal(new[] { "CLEAR", "RED" }, filter.Values.Select(v => v.Command));
        Assert.Equal("CLEAR", filter.Selection);
        // UsisStrings resource: a property outside the acquisition sequence reads "Undefined".
        Assert.Equal("Exposure time Undefined", exptime.Summary());
    }

    [Fact]
    public void OrderFrameBytes()
    {
        // Command, property, attribute and value are joined by ';', then '*', the checksum and
        // '\n'; STOP ALL without attribute or value writes only two segments.
        Assert.Equal("SET;EXPTIME;VALUE;2.5*43\n", Encoding.ASCII.GetString(USIS_OrderMessage.Create(EUSIS_Command.Set, "EXPTIME", EUSIS_Attribute.Value, "2.5").GetFrameBytes()));
        Assert.Equal("STOP;ALL*62\n", Encoding.ASCII.GetString(USIS_OrderMessage.Create(EUSIS_Command.Stop, "ALL").GetFrameBytes()));
    }

    [Fact]
    public void FramesFromBuffer_BecomeOrdersAndReplies()
    {
        var order = new USIS_OrderMessage();
        // Text written by GetFrameBytes parses back to the same four fields, so encoding and
        // decoding agree.
        Assert.True(order.FromFrameSegments(ReadFrame("SET;EXPTIME;VALUE;2.5*43\n").Segments));
        Assert.Equal((EUSIS_Command.Set, "EXPTIME", EUSIS_Attribute.Value, "2.5"), (order.Command, order.Property, order.Attribute, order.Value));

        // STOP and CALIB carry no attribute and may carry no value.
        Assert.True(order.FromFrameSegments(ReadFrame("STOP;ALL*62\n").Segments));
        Assert.Equal((EUSIS_Command.Stop, "ALL", ""), (order.Command, order.Property, order.Value));
        Assert.True(order.FromFrameSegments(ReadFrame("CALIB;FILTER*7E\n").Segments));
        Assert.Equal(EUSIS_Command.Calib, order.Command);
        // Other orders still need their attribute.
        Assert.False(order.FromFrameSegments(new List<byte[]> { Ascii("SET"), Ascii("EXPTIME") }));

        // A reply puts the error code first, then property, attribute, status and value; the text
        // "OK" maps to EUSIS_Status.Ok.
        Assert.True(USIS_ReplyMessage.Create(ReadFrame("C00;EXPTIME;VALUE;OK;2.5*7D\n").Segments, out USIS_ReplyMessage reply));
        Assert.Equal(("C00", "EXPTIME", EUSIS_Status.Ok, "2.5"), (reply.ErrorCode, reply.Property, reply.Status, reply.Value));

        // The generic message reads back the four segments it writes.
        var message = new USIS_Message { Command = EUSIS_Command.Get, Property = "EXPTIME", Attribute = "VALUE", Value = "1" };
        var back = new USIS_Message();
        // Going through bytes and ReadFrame means the checksum GetFrameBytes writes must be one
        // Read accepts.
        Assert.True(back.FromFrameSegments(ReadFrame(Encoding.ASCII.GetString(message.GetFrameBytes())).Segments));
        Assert.Equal((EUSIS_Command.Get, "EXPTIME", "VALUE", "1"), (back.Command, back.Property, back.Attribute, back.Value));
    }

    [Fact]
    public void ReplyAndOrder_UpdateDevice_RaiseDataUpdated()
    {
        USIS_Device device = LoadDemo();
        int raised = 0;
        // Each DataUpdated raise adds one; the final count of 2 is one for the EXPTIME reply and
        // one for the LAMP order, with none for the repeated reply.
        device.Properties["EXPTIME"].DataUpdated += (s, e) => raised++;
        device.Properties["LAMP"].DataUpdated += (s, e) => raised++;

        Assert.True(USIS_ReplyMessage.Create(ReadFrame("C00;EXPTIME;VALUE;OK;2.5*7D\n").Segments, out USIS_ReplyMessage reply));
        Assert.True(device.Update(reply));
        // Update returns whether the property changed; the same reply again changes nothing, so it
        // returns false and raises no event.
        Assert.False(device.Update(reply)); // unchanged: no notice
        var exptime = (USIS_Value)device.Properties["EXPTIME"];
        Assert.Equal(2.5, exptime.Value);
        // The device reached the ordered value, also for a value without a step.
        exptime.Step = 0;
        Assert.True(exptime.IsValidValue("2.5"));

        var order = new USIS_OrderMessage();
        // The switch takes the value "1" as the on state.
        Assert.True(order.FromFrameSegments(ReadFrame("SET;LAMP;VALUE;1*13\n").Segments));
        Assert.True(device.Update(order));
        Assert.True(((USIS_Switch)device.Properties["LAMP"]).State);
        Assert.Equal(2, raised);
    }

    [Fact]
    public void DeviceSideAnswer()
    {
        USIS_Device device = LoadDemo();
        // GetAnswerFrameBytes builds the frame a device sends back to a GET, with the property's
        // current value, 1 from the YAML.
        Assert.Equal("C00;EXPTIME;VALUE;OK;1*65\n", Encoding.ASCII.GetString(device.Properties["EXPTIME"].GetAnswerFrameBytes(EUSIS_Command.Get, EUSIS_Attribute.Value, "C00")));

        // An enumerator with nothing selected answers an empty value.
        var filter = (USIS_Enumerator)device.Properties["FILTER"];
        // Index -1 leaves nothing selected; the answer keeps all five segments, the last one empty
        // before the checksum.
        filter.SelectedIndex = -1;
        Assert.Equal("C00;FILTER;VALUE;OK;*0C\n", Encoding.ASCII.GetString(filter.GetAnswerFrameBytes(EUSIS_Command.Get, EUSIS_Attribute.Value, "C00")));
    }

    [Fact]
    public void FitsKeys()
    {
        USIS_Device device = LoadDemo();
        ((USIS_Value)device.Properties["EXPTIME"]).Value = 2.5;
        // The keyword is the USIS name, the value a number for a USIS_Value, and the comment its
        // label with the unit in brackets; an enumerator gives its selection as a string.
        Assert.True(device.Properties["EXPTIME"].GetFitsKey(out var key));
        Assert.Equal(("EXPTIME", 2.5, "Exposure time [s]"), (key.KEYWORD, key.KEYVAL_DOUBLE, key.COMMENT));
        Assert.True(device.Properties["FILTER"].GetFitsKey(out key));
        Assert.Equal("CLEAR", key.KEYVAL_STR);
    }

    [Fact]
    public void XmlSaveAndRestore()
    {
        USIS_Device device = LoadDemo();
        device.Name = "Saved name";
        ((USIS_Value)device.Properties["EXPTIME"]).Value = 2.5;
        ((USIS_Switch)device.Properties["LAMP"]).State = true;
        ((USIS_Text)device.Properties["OBSERVER"]).Text = "Ann";
        ((USIS_Enumerator)device.Properties["FILTER"]).Selection = "RED";
        // The device and each property write into one root node and read from it separately;
        // restoring onto a freshly loaded device shows the values come from the XML and not from
        // the YAML.
        var doc = new XmlDocument();
        XmlNode root = doc.AppendChild(doc.CreateElement("USIS"));
        Assert.True(device.Write(root));
        foreach (USIS_Property p in device.Properties.Values)
            Assert.True(p.Write(root));

        USIS_Device restored = LoadDemo();
        Assert.True(restored.Read(root));
        foreach (USIS_Property p in restored.Properties.Values)
            Assert.True(p.Read(root));
        Assert.Equal("Saved name", restored.Name);
        Assert.Equal(2.5, ((USIS_Value)restored.Properties["EXPTIME"]).Value);
        Assert.True(((USIS_Switch)restored.Properties["LAMP"]).State);
        Assert.Equal("Ann", ((USIS_Text)restored.Properties["OBSERVER"]).Text);
        Assert.Equal("RED", ((USIS_Enumerator)restored.Properties["FILTER"]).Selection);
    }

    [Fact]
    public void ErrorPaths()
    {
        // Bad frame: no checksum separator, a checksum that is not hex, or one that does not match.
        foreach (string bad in new[] { "SET;EXPTIME;VALUE;2.5\n", "SET;EXPTIME;VALUE;2.5*ZZ\n", "SET;EXPTIME;VALUE;2.5*44\n" })
        {
            byte[] buffer = Ascii(bad);
            int index = 0;
            // Each bad frame still ends with its newline, so Read returns true, having consumed a
            // frame, while valid is false.
            Assert.True(USIS_Frame.Read(buffer, buffer.Length, ref index, out _, out bool valid));
            Assert.False(valid);
        }

        // Unknown property: nothing is updated.
        USIS_Device device = LoadDemo();
        // FindProperty and Update both return false for an unknown name, and the device is left as
        // it was.
        Assert.False(device.FindProperty("NOPE", out _));
        Assert.False(device.Update(USIS_ReplyMessage.Create(EUSIS_Command.Get, "NOPE", EUSIS_Attribute.Value, "C00", EUSIS_Status.Ok, "1")));

        // Unknown status in a reply frame throws.
        Assert.ThrowsAny<Exception>(() => USIS_ReplyMessage.Create(ReadFrame("C00;EXPTIME;VALUE;Weird;2.5*34\n").Segments, out _));

        // YAML error: false and no device (the error text comes from UsisStrings).
        string file = Path.GetTempFileName();
        // An unclosed flow sequence makes the YAML unparsable; the out array comes back empty, so
        // Assert.Empty can check it.
        File.WriteAllText(file, "Device: [unclosed\n");
        Assert.False(USIS_Device.ReadDevice_Yaml(file, out USIS_Device[] devices));
        Assert.Empty(devices);
        File.Delete(file);
    }
}
