namespace ScomberWPF.twitter {
    /// <summary>
    /// This enum is at namespace level, apart from the private enum of the same name inside
    /// TwitterClient, so the two are separate types.
    /// </summary>
    internal enum Parameter {
        #region パラメーター
        /// <summary>Twitter がアプリケーションに提供するコンシューマーキー</summary>
        oauth_consumer_key,

        /// <summary>リクエストやレスポンスを判別するための、任意の文字列</summary>
        oauth_nonce,

        /// <summary>署名で指定したら、ここに署名が格納される</summary>
        oauth_signature,

        /// <summary>使用する暗号化アルゴリズム (PLAINTEXT / RSA-SHA1 / HMAC-SHA1)</summary>
        oauth_signature_method,

        /// <summary>リクエスト時刻を 1970 年 1 月 1 日 (UTC) からの秒数で表したタイムスタンプ</summary>
        oauth_timestamp,

        /// <summary>コンシューマーに与えられる認証トークン (ユーザーアクセストークン)</summary>
        oauth_token,

        /// <summary>Twitter が与えたPIN認証番号</summary>
        oauth_verifier,

        /// <summary>OAuth のバージョンを示す (1.0 / 1.0a)</summary>
        oauth_version,
        #endregion
    }
}
