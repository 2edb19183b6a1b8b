/*
 * Plain data holder with a boolean flag that starts false and an unsigned request ID.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenlaVo.Controls
{
  public class fenlerenListItemTag
  {
    public bool IsAuthorizationRequest;
    public uint RequestID;
    public fenlerenListItemTag()
    {
      IsAuthorizationRequest = false;
    }
  }
}
