using CyviTia.Phone.Net;
using BrariTro.Episode1.Controller;

namespace BrariTro.Episode1.Controller.Net
{
    class RemoteController
    {
    }


}
