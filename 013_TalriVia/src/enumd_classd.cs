/*
 * Flag enums for privileges and account types: SUPERVISOR (3) includes the USER bit, and each
 * service-like type ORs in USER (0x1).
 */
namespace TalriVia {
    public enum USER_PRIVILEGES { NONE, USER = 0x1, SUPERVISOR = 0x1 | 0x2, SYSTEM_USER = (1 << 2) };
    public enum USER_TYPE { UNKNOWN, USER = 0x00000001, GROUP = 0x00000002, ALIAS = 0x00000004, GATEWAY = (0x00000010 | 0x1), CONNECTOR = (0x00000020 | 0x1), FAX_CONNECTOR = (0x00000040 | 0x1), CONVERTER = (0x00000080 | 0x1) };
    public delegate void XmlDispatch( System.Xml.XmlTextReader Request, System.Xml.XmlTextWriter Response );
}
