/*
 * Contracts for an object that raises outgoing text and one that takes incoming text, plus a
 * three-level trace setting.
 */
using System;

namespace DradaBex.IndiCom
{
    public interface ITextToSend
    {
        event EventHandler<string> TextToSend;
    }
    public interface ITextReceived
    {
        void TextReceived(string text);
    }
    public enum IndiTraceLevel
    {
        None = 0,
        Truncated = 1,
        Full = 2
    }
}
