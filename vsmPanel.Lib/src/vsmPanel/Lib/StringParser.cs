using System;
using System.Text;

namespace vsmPanel.Lib;

/// <summary>
/// String parsing class streamlining the process of sequential
/// string parsing.
/// </summary>
public class StringParser
{
    /// <summary>
    /// String to parse.
    /// </summary>
    protected string m_sString;

    /// <summary>
    /// Current index.
    /// </summary>
    protected int m_nIndex;

    /// <summary>
    /// Indicates wether whitespace is ignored during parsing.
    /// </summary>
    protected bool m_bIgnoreWhitespace;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sString">String to parse.</param>
    /// <exception cref="System.ArgumentNullException">string to be parsed
    /// is null.</exception>
    public StringParser(string sString)
    {
        if (sString == null)
        {
            // Null is rejected here so that every other method can index the string without
            // checking.
            throw new ArgumentNullException();
        }

        m_sString = sString;
        m_nIndex = 0;
    }

    /// <summary>
    /// Skip whitespace.
    /// </summary>
    public void SkipWhitespace()
    {
        while (m_nIndex < m_sString.Length && char.IsWhiteSpace(m_sString[m_nIndex]))
        {
            m_nIndex++;
        }
    }

    /// <summary>
    /// Read in an integer value.
    /// </summary>
    /// <param name="bIgnoreWhitespace">Indicates wether whitespace
    /// are to be ignored while parsing an integer value.</param>
    /// <returns>Integer value.</returns>
    /// <exception cref="StringParseException">If the string cannot be
    /// parsed as an integer value.</exception>
    public int ReadInteger(bool bIgnoreWhitespace)
    {
        StringBuilder value = new StringBuilder();

        try
        {
            if (bIgnoreWhitespace)
            {
                SkipWhitespace();
            }
            // Only digits are taken, so a sign is never read: "-5" parses nothing and leaves the
            // index at '-'.
            while (m_nIndex < m_sString.Length && char.IsDigit(m_sString[m_nIndex]))
            {
                value.Append(m_sString[m_nIndex]);
                m_nIndex++;
            }
        }
        catch (Exception ex)
        {
            throw new StringParseException(ex.Message);
        }

        // An empty digit run or overflow is reported as StringParseException.
        try
        {
            return int.Parse(value.ToString());
        }
        catch (Exception ex)
        {
            throw new StringParseException(ex.Message);
        }
    }

    /// <summary>
    /// Read a character.
    /// </summary>
    /// <param name="bIgnoreWhitespace">Indicates wether whitespace is to
    /// be ignored while parsing the character.</param>
    /// <returns>The character read.</returns>
    /// <exception cref="StringParseException">If character cannot be read
    /// from the string.</exception>
    public char ReadChar(bool bIgnoreWhitespace)
    {
        try
        {
            if (bIgnoreWhitespace)
            {
                SkipWhitespace();
            }

            // The index advances only on success; reading past the end becomes a
            // StringParseException.
            return m_sString[m_nIndex++];
        }
        catch (Exception ex)
        {
            throw new StringParseException(ex.Message);
        }
    }

    /// <summary>
    /// Expects the parser to encounter a given character at the current
    /// position.
    /// </summary>
    /// <param name="chChar">Character to expect.</param>
    /// <param name="bIgnoreWhitespace">Indicates wether whitespace is to
    /// be ignored while parsing the character.</param>
    /// <exception cref="StringParseException">If the character expected
    /// was not found.</exception>
    public void ExpectChar(char chChar, bool bIgnoreWhitespace)
    {
        // On a mismatch the character has still been consumed.
        if (ReadChar(bIgnoreWhitespace) != chChar)
        {
            throw new StringParseException("Unexpected Character!");
        }
    }

    /// <summary>
    /// Read a string terminated by a specific character.
    /// </summary>
    /// <param name="chTerminator">Terminator character.</param>
    /// <returns>Read string.</returns>
    /// <exception cref="StringParseException">If string cannot be read.</exception>
    public string ReadString(char chTerminator)
    {
        return ReadString(chTerminator, false);
    }

    /// <summary>
    /// Read a string terminated by a specific character.
    /// </summary>
    /// <param name="chTerminator">Terminator character.</param>
    /// <param name="bSkipWhitespace">Indicates wether whitespace is
    /// to be skipped before attempting to parse the string.</param>
    /// <returns>Read string.</returns>
    /// <exception cref="StringParseException">If string cannot be read.</exception>
    public string ReadString(char chTerminator, bool bSkipWhitespace)
    {
        if (bSkipWhitespace)
        {
            SkipWhitespace();
        }

        if (Eof)
        {
            // Null means nothing was left to read; an empty string means the terminator came
            // straight away.
            return null;
        }

        StringBuilder value = new StringBuilder();

        try
        {
            while (m_nIndex < m_sString.Length)
            {
                if (m_sString[m_nIndex] == chTerminator)
                {
                    // The terminator is consumed but not returned; if it is never found, the rest
                    // of the string is returned.
                    m_nIndex++;
                    break;
                }
                else
                {
                    value.Append(m_sString[m_nIndex]);
                    m_nIndex++;
                }
            }
        }
        catch (Exception ex)
        {
            throw new StringParseException(ex.Message);
        }

        return value.ToString();
    }

    /// <summary>
    /// Read a string until the end of the string reached.
    /// </summary>
    /// <returns>The remainder of the string.</returns>
    /// <exception cref="StringParseException">If string cannot be read.</exception>
    public string ReadRemaining()
    {
        try
        {
            return m_sString.Substring(m_nIndex, m_sString.Length - m_nIndex);
        }
        catch (Exception ex)
        {
            throw new StringParseException(ex.Message);
        }
    }

    /// <summary>
    /// Read a string until the next whitespace is encountered.
    /// </summary>
    /// <returns>String until the next whitespace.</returns>
    /// <exception cref="StringParseException">If string cannot be read.</exception>
    public string ReadString()
    {
        return ReadString(false);
    }

    /// <summary>
    /// Read a string until the next whitespace is encountered.
    /// </summary>
    /// <param name="bSkipWhitespace">Indicates wether whitespace is
    /// to be skipped before attempting to parse the string.</param>
    /// <returns>String until the next whitespace.</returns>
    /// <exception cref="StringParseException">If string cannot be read.</exception>
    public string ReadString(bool bSkipWhitespace)
    {
        if (bSkipWhitespace)
        {
            SkipWhitespace();
        }

        if (Eof)
        {
            return null;
        }

        StringBuilder value = new StringBuilder();

        try
        {
            // The whitespace that ends the token is left unread for the next call.
            while (m_nIndex < m_sString.Length && !char.IsWhiteSpace(m_sString[m_nIndex]))
            {
                value.Append(m_sString[m_nIndex]);
                m_nIndex++;
            }
        }
        catch (Exception ex)
        {
            throw new StringParseException(ex.Message);
        }

        return value.ToString();
    }

    /// <summary>
    /// Current character index.
    /// </summary>
    public int Index
    {
        get
        {
            return m_nIndex;
        }
    }

    /// <summary>
    /// Resets the parser to the beginning of the string.
    /// </summary>
    public void Reset()
    {
        m_nIndex = 0;
    }

    /// <summary>
    /// Boolean indicating end of string.
    /// </summary>
    public bool Eof
    {
        get
        {
            // True for an empty string right after construction.
            return m_nIndex >= m_sString.Length;
        }
    }
}

/// <summary>
/// Exception indicating a string parse error.
/// </summary>
public class StringParseException : Exception
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sMessage">Exception message.</param>
    public StringParseException(string sMessage)
        : base(sMessage)
    {
    }
}
