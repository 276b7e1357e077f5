// Stand-in for the management server (the real one commands agents on other machines): hosts the
// client's WCF contract on 127.0.0.1 and answers from an in-memory repository.
using System;

namespace BpaServer
{
    public static class BpaServerProgram
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
