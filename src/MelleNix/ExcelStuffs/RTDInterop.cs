using System;

namespace MelleNix
{
    /// <summary>
    /// Bit flags combined with OR. The values follow the COM class-context bits, so a combination
    /// can be passed directly to COM activation calls.
    /// </summary>
    [Flags]
    public enum CLSCTX : int
    {
        CLSCTX_NONE =                 0x0,
        CLSCTX_INPROC_SERVER =        0x1,
        CLSCTX_INPROC_HANDLER =       0x2,
        CLSCTX_LOCAL_SERVER =         0x4,
        CLSCTX_INPROC_SERVER16 =      0x8,
        CLSCTX_REMOTE_SERVER =       0x10,
        CLSCTX_INPROC_HANDLER16 =    0x20,

        CLSCTX_NO_CODE_DOWNLOAD =   0x400,
        CLSCTX_NO_CUSTOM_MARSHAL =  0x1000,
        CLSCTX_ENABLE_CODE_DOWNLOAD=0x2000,
        CLSCTX_NO_FAILURE_LOG =     0x4000,
        CLSCTX_DISABLE_AAA =       0x8000,
        CLSCTX_ENABLE_AAA =        0x10000,
        CLSCTX_FROM_DEFAULT_CONTEXT =0x20000,
        CLSCTX_ACTIVATE_X86_SERVER = 0x40000,
        /// <summary>
        /// This is an alias with the same bit as CLSCTX_ACTIVATE_X86_SERVER, so the two names
        /// cannot be told apart.
        /// </summary>
        CLSCTX_ACTIVATE_32_BIT_SERVER =CLSCTX_ACTIVATE_X86_SERVER,
        CLSCTX_ACTIVATE_64_BIT_SERVER = 0x80000,
        CLSCTX_ENABLE_CLOAKING = 0x100000,
        CLSCTX_APPCONTAINER = 0x400000,
        CLSCTX_ACTIVATE_AAA_AS_IU = 0x800000,
        CLSCTX_ACTIVATE_ARM32_SERVER = 0x2000000,
        /// <summary>
        /// 0x80000000 does not fit in int, so the unchecked cast stores the same bit pattern as a
        /// negative number.
        /// </summary>
        CLSCTX_PS_DLL =           unchecked((int)0x80000000),

        CLSCTX_INPROC =        (CLSCTX_INPROC_SERVER|CLSCTX_INPROC_HANDLER),
        CLSCTX_ALL =           (CLSCTX_INPROC_SERVER| CLSCTX_INPROC_HANDLER| CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER),
        CLSCTX_SERVER =        (CLSCTX_INPROC_SERVER|CLSCTX_LOCAL_SERVER|CLSCTX_REMOTE_SERVER)
    }

    [Flags]
    public enum REGCLS : int
    {
        /// <summary>
        /// Because this value is 0, HasFlag(REGCLS_SINGLEUSE) is true for every value. Test for it
        /// by equality instead.
        /// </summary>
        REGCLS_SINGLEUSE =    0,     // class object only generates one instance
        REGCLS_MULTIPLEUSE=   1,     // same class object genereates multiple inst.
        REGCLS_MULTI_SEPARATE=2,     // multiple use, but separate control over each context.
        REGCLS_SUSPENDED=     4,     // register is as suspended, will be activated
        REGCLS_SURROGATE =    8,     // must be used when a surrogate process
                                     // is trying to register a multiple use object
        REGCLS_AGILE =        0x10  // OLE 2.0 flag - The registered OLE object
                                    // can be used by any apartment in the process.
    }
}
