/*
 * Declares the callback signature for reporting upload stream progress.
 */
namespace kabala.sdk.upload
{
    public delegate void ProgressUploadStreamReportDelegate(object sender, ProgressUploadStreamReportEventArgs args);
}
