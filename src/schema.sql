-- 바이오인증: KIOSK 디비의 회원 바이오인증 등록 테이블
CREATE TABLE 바이오인증 (
    매장코드 NVARCHAR(10) NOT NULL,
    아이디 INT NOT NULL,
    회원휴대폰번호 NVARCHAR(20) NOT NULL,
    인증구분 NVARCHAR(1) NOT NULL,
    본점송신여부 NVARCHAR(1) NOT NULL DEFAULT '0'
);
