/*
 * Tag data for one item: a request ID plus a flag marking authorization requests, which starts
 * false.
 */
namespace ZenlaVo.Controls.fenlerenView
{
    public class fenlerenViewItemTag
    {
        public bool IsAuthorizationRequest;
        public uint RequestID;

        public fenlerenViewItemTag()
        {
            this.IsAuthorizationRequest = false;
        }
    }
}
