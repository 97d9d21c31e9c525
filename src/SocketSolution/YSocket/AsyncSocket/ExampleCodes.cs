/*
 * Declares an empty class that holds no members and runs nothing.
 */
using YSocket;
using YSocket.AsyncSocket;

namespace SocketSolution.YSocket.AsyncSocket
{
    class ExampleCodes
    {

    }
}
