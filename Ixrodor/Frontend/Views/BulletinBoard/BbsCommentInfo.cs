/*
 * Holds one bulletin board comment as a set of readonly fields, filled only by the constructors. A
 * Message supplies every field, and Program.Preferences decides Mine and Cite when the object is
 * built. A CommentContents plus a separate article key copies the same data but leaves Mine and
 * Cite false. The third constructor makes a System-type comment from just a number and body lines.
 */
using System;
using Ixrodor.Providers;

namespace Ixrodor.Frontend.Views.BulletinBoard
{
  /// <summary>
  /// 掲示板のコメントを表現するクラスです。
  /// </summary>
  public sealed class BbsCommentInfo
  {
    /// <summary>
    /// コメントの所属先である記事のキー。
    /// </summary>
    public readonly ArticleKey ArticleKey;

    /// <summary>
    /// コメントの取得元。
    /// </summary>
    public readonly Comment Source;

    /// <summary>
    /// コメントのコメント番号。
    /// </summary>
    public readonly Int32 Number;

    /// <summary>
    /// コメントの本文を表す文字列の配列。
    /// </summary>
    public readonly String[] Body;

    /// <summary>
    /// コメントのタイプ。
    /// </summary>
    public readonly CommentType Type;

    /// <summary>
    /// コメントを投稿したユーザーのニックネーム。
    /// </summary>
    public readonly String Author;

    public readonly String Repl;

    /// <summary>
    /// コメント投稿時のトリップの計算結果。
    /// </summary>
    public readonly String Trip;

    /// <summary>
    /// コメントを投稿した時の、ユーザーのメールアドレス。
    /// </summary>
    public readonly String Mail;

    public readonly String Hash;

    public readonly String BeId;

    /// <summary>
    /// コメントを投稿した日時。
    /// </summary>
    public readonly System.Nullable<System.DateTime> Time;

    /// <summary>
    /// このコメントが、現在の利用者によって投稿されたコメントであるかどうか。
    /// </summary>
    public readonly bool Mine;

    /// <summary>
    /// このコメントが、現在の利用者に宛てられたコメントであるかどうか。
    /// </summary>
    public readonly bool Cite;

    /// <summary>
    /// Mine and Cite are worked out once here, so later preference changes do not update an
    /// existing object.
    /// </summary>
    public BbsCommentInfo(Message message)
    {
      this.ArticleKey = message.ArticleKey;
      this.Source = message.Source;
      this.Number = message.Number;
      this.Body = message.Body;
      // The type comes from message.Source, so a message with a null Source throws here.
      this.Type = message.Source.Type;
      this.Author = message.Author;
      this.Repl = message.Repl;
      this.Trip = message.Trip;
      this.Mail = message.Mail;
      this.Hash = message.Hash;
      this.BeId = message.BeId;
      this.Time = message.Time;
      this.Mine = Program.Preferences.TreatAsMyComment(message);
      this.Cite = Program.Preferences.TreatAsReplyToMe(message);
    }

    /// <summary>
    /// Mine and Cite keep their default false, since no preference check runs on this path.
    /// </summary>
    public BbsCommentInfo(ArticleKey articleKey, CommentContents contents)
    {
      this.ArticleKey = articleKey;
      this.Source = contents.Source;
      this.Number = contents.Number;
      this.Body = contents.Body;
      this.Type = contents.Type;
      this.Author = contents.Author;
      this.Repl = contents.Repl;
      this.Trip = contents.Trip;
      this.Mail = contents.Mail;
      this.Hash = contents.Hash;
      this.BeId = contents.BeId;
      this.Time = contents.Time;
    }

    /// <summary>
    /// Source, author, mail, trip and time stay null. Zero is accepted as a number, but any
    /// negative number throws. With params, a call such as (key, 0, "a", "b") gives a two-line
    /// Body. A null body only arrives when null is passed as the array itself.
    /// </summary>
    public BbsCommentInfo(ArticleKey articleKey, int number, params String[] body)
    {
      if (number < 0)
      {
        throw new ArgumentException();
      }
      if (body == null)
      {
        throw new ArgumentNullException("body");
      }
      this.ArticleKey = articleKey;
      this.Number = number;
      this.Body = body;
      this.Type = CommentType.System;
    }
  }
}
