// 接続クラス（ApiConnectionBaseの派生）が RETRY_MODE をそのまま書けるように
global using RETRY_MODE = ApiConnection.RETRY_MODE;
