namespace CaptureViewer
{
    public partial class App
    {
    }
}
