namespace Zentevik.GALNENIA.SpeechExec.Common.EventHandling
{
    //-------------------------------------------------------------------------
    public delegate void VoidDelegate();
}
