namespace BSControl
{
    internal static class Constants
    {
        // 설정 파일 암호화 키 (DES, 8 bytes)
        public const string DES_KEY = "BSCtrl#1";

        // 설정 파일: 실행 폴더 기준
        public const string cfgPath = "BSControl.cfg";
    }
}
