/*
 * Signature for click handlers that receive ClickEventArgs.
 */
namespace MivoLin
{
    public delegate void ClickEventHandler(object sender, ClickEventArgs e);
}
