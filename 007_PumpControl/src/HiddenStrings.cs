// Hidden-string accessors (na.tf.X(), dmak.tf.X(), TcpConnector's tf.X()): the strings are not decoded here; each
// accessor returns its own name.

namespace na
{
    public static partial class tf
    {
        /// <summary>
        /// Each accessor is an expression-bodied method whose result is nameof of itself, a
        /// constant string equal to its own identifier: CG() returns "CG" and Cg() returns "Cg".
        /// Nothing is looked up or computed at run time, and renaming a method also changes the
        /// text it returns.
        /// </summary>
        public static string CG() => nameof(CG);
        public static string CH() => nameof(CH);
        public static string CO() => nameof(CO);
        public static string CP() => nameof(CP);
        public static string CQ() => nameof(CQ);
        public static string CR() => nameof(CR);
        public static string CS() => nameof(CS);
        public static string CT() => nameof(CT);
        public static string CU() => nameof(CU);
        public static string CV() => nameof(CV);
        /// <summary>
        /// These names differ from the ones above only by case. C# identifiers are case-sensitive,
        /// so CG() and Cg() are separate methods with different results, and only a case-sensitive
        /// comparison of their results tells them apart.
        /// </summary>
        public static string Cg() => nameof(Cg);
        public static string Ch() => nameof(Ch);
        public static string Co() => nameof(Co);
        public static string Cp() => nameof(Cp);
        public static string Cq() => nameof(Cq);
        public static string Cr() => nameof(Cr);
        public static string Cs() => nameof(Cs);
        public static string Ct() => nameof(Ct);
        public static string Cu() => nameof(Cu);
        public static string HO() => nameof(HO);
        public static string HP() => nameof(HP);
        public static string HQ() => nameof(HQ);
        public static string Ho() => nameof(Ho);
        public static string Hp() => nameof(Hp);
        public static string IX() => nameof(IX);
        public static string IY() => nameof(IY);
        public static string IZ() => nameof(IZ);
        public static string Ii() => nameof(Ii);
        public static string Iw() => nameof(Iw);
        public static string Ix() => nameof(Ix);
        public static string Iy() => nameof(Iy);
        public static string Iz() => nameof(Iz);
        public static string KF() => nameof(KF);
        public static string KG() => nameof(KG);
        public static string KH() => nameof(KH);
        public static string Kf() => nameof(Kf);
        public static string Kg() => nameof(Kg);
        public static string LY() => nameof(LY);
        public static string LZ() => nameof(LZ);
        public static string Lz() => nameof(Lz);
        /// <summary>
        /// Single-letter names follow the same rule: U() returns "U", f() returns "f" and l()
        /// returns "l".
        /// </summary>
        public static string U() => nameof(U);
        public static string aG() => nameof(aG);
        public static string aH() => nameof(aH);
        public static string ag() => nameof(ag);
        public static string bR() => nameof(bR);
        public static string bq() => nameof(bq);
        public static string bv() => nameof(bv);
        public static string f() => nameof(f);
        public static string gY() => nameof(gY);
        public static string gZ() => nameof(gZ);
        public static string gq() => nameof(gq);
        public static string gx() => nameof(gx);
        public static string gy() => nameof(gy);
        public static string iA() => nameof(iA);
        public static string iB() => nameof(iB);
        public static string ia() => nameof(ia);
        public static string ib() => nameof(ib);
        public static string jF() => nameof(jF);
        public static string l() => nameof(l);
        public static string lA() => nameof(lA);
        public static string lB() => nameof(lB);
        public static string lC() => nameof(lC);
        public static string lE() => nameof(lE);
        public static string lF() => nameof(lF);
        public static string la() => nameof(la);
        public static string lb() => nameof(lb);
        public static string lc() => nameof(lc);
        public static string ld() => nameof(ld);
        public static string le() => nameof(le);
    }
}

namespace dmak
{
    public static partial class tf
    {
        /// <summary>
        /// A separate tf class in namespace dmak, so these methods never clash with na.tf. PSI()
        /// returns "PSI" and psi() returns "psi", two distinct strings that differ only by case.
        /// </summary>
        public static string PSI() => nameof(PSI);
        public static string klbf() => nameof(klbf);
        public static string psi() => nameof(psi);
    }
}

namespace PumpControl.Comm
{
    /// <summary>
    /// Internal, so it is visible only inside its own assembly, and it is not partial. Its name tf
    /// is shared with na.tf and dmak.tf, so code that imports more than one of these namespaces
    /// must qualify which tf it means.
    /// </summary>
    internal static class tf
    {
        /// <summary>
        /// Returns "TryTcpConnection". As in the other blocks, each of the five results here is a
        /// fixed string equal to its method's name.
        /// </summary>
        public static string TryTcpConnection() => nameof(TryTcpConnection);
        public static string TcpConnected() => nameof(TcpConnected);
        public static string TcpConnectionFail() => nameof(TcpConnectionFail);
        public static string ErrorMessage() => nameof(ErrorMessage);
        public static string StopTcpConnector() => nameof(StopTcpConnector);
    }
}
