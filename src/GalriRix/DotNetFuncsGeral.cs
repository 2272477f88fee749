using System;

namespace GalriRix
{
    public unsafe partial class DotNetFuncsGeral
    {
        //Levanta a mensagem da exceção na sessão do PowerBuilder e devolve o resultado para o handler.
        static public Int32 throwsException2PB(IPB_Session* session, Exception e)
        {
            return session->ThrowException(e.Message);
        }
    }
}
