using System;
using System.Collections.Generic;
using System.Linq;
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Logs.Impl;

/// <summary>
/// Compute the similarity between a potential log message and a log template.
/// --Description of algorithm--
/// With the original log message, compare to its corresponding template, and assign a score for how many
/// tokens match including Regular Text, Whitespace, and the Formatting Anchors.
/// Iterate through both the log message and the template, attempting to match tokens.
/// If the tokens exactly match, then assign a point and continue.
/// If the tokens don't match:
///     - If the log message token is Regular Text:
///         - If the log template token is Regular Text, search for a matching starting or ending text
///         - If the log template token is a wildcard (*)
///     - If the log message token is Whitespace, search for the same whitespace in the template and continue],
///     if not it should also check if the next message token is similar to the template token
///     - Else if the log message token is a formatting anchor, check to see if it is part of the template and continue.
/// Exit the loop if we have either exhausted the log message tokens or template tokens.
/// If the number of matches is below the minimum threshold, it is deemed a bad match. If the cluster exactly or
/// partially under or over flows the log message, it is also deemed a bad match.
/// Return the final score.
/// </summary>
public static class LogStatementSimilarity
{
    /// <summary>
    /// Returns 0 if either list is empty or the message has no RegularText. Otherwise it returns
    /// the score, but only when every message token was consumed and the score reaches the
    /// threshold.
    /// </summary>
    public static int ComputeSimilarityScore(LogMessageTokens logMessageTokens, ClusterTemplateTokens templateTokens)
    {
        if (logMessageTokens.Tokens.Count == 0 || templateTokens.Tokens.Count == 0 ||
            !logMessageTokens.Tokens.Any(t => t is RegularText))
        {
            return 0;
        }

        var state = new MatchingState(logMessageTokens.Tokens, templateTokens.Tokens);
        while (state.CanContinue())
        {
            var msgFormatToken = state.CurrentMsgFormatToken();
            var templateToken = state.CurrentTemplateToken();

            if (msgFormatToken == null || templateToken == null)
            {
                break;
            }

            // Equal tokens by Token's == operator, or text that differs only by the trailing dot
            // handled below.
            if (msgFormatToken == templateToken || RelaxedTextEqualityForDSEV1184(msgFormatToken, templateToken))
            {
                state.Score++;
                state.AdvanceToNextMsgFormatToken();
                state.AdvanceToNextTemplateToken();
            }
            else if (msgFormatToken is RegularText msgFormatTextToken &&
                     FindSimilarityWhenMsgFormatTokenIsRegularText(msgFormatTextToken, templateToken, state))
            {
                // intentionally empty, state is updated in FindSimilarityWhenMsgFormatTokenIsRegularText
            }
            else if (msgFormatToken is LogFormattingAnchor &&
                     FindSimilarityWhenMsgFormatTokenIsFormattingAnchor(templateToken, state))
            {
                // intentionally empty, state is updated in FindSimilarityWhenMsgFormatTokenIsFormattingAnchor
            }
            else
            {
                // No rule aligns this pair. The remaining message tokens then make the result 0.
                break;
            }
        }

        // when score is lower than threshold or when there's message leftover to try to match, then
        // the log doesn't match the cluster template and we should return zero matches.
        if (state.HasMessageFormatLeftOver() || state.Score < MinimumSimilarity(logMessageTokens))
        {
            return 0;
        }

        return state.Score;
    }

    // A fix for DSEV-1184, where a formatting message that has a . is being treated as though
    // there were no later tokens, and trailing dots don't always get matched properly. This is a temp measure
    // until we figure out why LK doesn't appear to be generating the exact match for the statement.
    // See these tests for more details:
    // ShouldOnlyMatchTemplateIfItFallsBetweenAnchorsForDSEV1184Scenario4_Cluster_Template_Options_Are_same_before_removing_anchors_and_alphanumerals
    // ShouldOnlyMatchTemplateIfItFallsBetweenAnchorsForDSEV1184Scenario5_Cluster_Template_Options_Are_same_after_removing_anchors_and_alphanumerals
    private static bool RelaxedTextEqualityForDSEV1184(Token msgFormatToken, Token templateToken)
    {
        // Accepts text that matches except for one trailing dot right after a digit, on either
        // side. Example: "v1.2." matches "v1.2".
        if (msgFormatToken is not RegularText regTextFormatToken || templateToken is not RegularText regTextTemplateToken)
        {
            return false;
        }

        // The length check keeps the index at Length - 2 in range.
        if (regTextFormatToken.Text.Length > 1 && regTextFormatToken.Text.EndsWith(".") && char.IsDigit(regTextFormatToken.Text[regTextFormatToken.Text.Length - 2]))
        {
            return regTextFormatToken.Text.Substring(0, regTextFormatToken.Text.Length - 1) == regTextTemplateToken.Text;
        }

        return regTextTemplateToken.Text.Length > 1 && regTextTemplateToken.Text.EndsWith(".") && char.IsDigit(regTextTemplateToken.Text[regTextTemplateToken.Text.Length - 2]) && regTextFormatToken.Text == regTextTemplateToken.Text.Substring(0, regTextTemplateToken.Text.Length - 1);
    }

    private static bool FindSimilarityWhenMsgFormatTokenIsFormattingAnchor(Token templateToken, MatchingState state)
    {
        if (templateToken is RegularText)
        {
            // if the msg has an anchor and the template has regular text, then we should continue to the next anchor in the msg format
            // additionally try to advance the template towards the next Message Format Token if a match is found,
            // i.e Microsoft.Extensions.Logging.RoutingOpenTelemetryLogger routers in the service (OTEL)
            // FormattingAnchors skip ahead in messageformat through any anchors, since we want to attempt to match the regulartextstu
            // Consume Formatting Anchors in the Message Format
            var nextMsgFormat = state.PeekNextMsgFormatToken();
            // Consecutive anchors collapse, so the next step aims at the token after them.
            while (nextMsgFormat is LogFormattingAnchor)
            {
                state.AdvanceToNextMsgFormatToken();
                nextMsgFormat = state.PeekNextMsgFormatToken();
            }

            // if the next msg format token isn't found and we reach the end, we should opt to just tick the whitespace count
            state.TryAdvanceToTarget(nextMsgFormat, state.AdvanceToNextTemplateToken, state.PeekNextTemplateToken);

            // The anchor counts as one match against the template text.
            state.Score++;
            state.AdvanceToNextMsgFormatToken();
            state.AdvanceToNextTemplateToken();

            return true;
        }
        else if (templateToken is Wildcard)
        {
            var nextMsgFormat = state.PeekNextMsgFormatToken();
            // in case of a Regular Text ignore it, treat it like a whitespace
            if (nextMsgFormat is Whitespace or RegularText)
            {
                // The message text that follows, up to the next anchor.
                var nextSubSeqMsgFormat = state.NextMsgFormatSubSequenceUntil(t => t is LogFormattingAnchor);

                if (nextSubSeqMsgFormat.Count > 0)
                {
                    // Windows of that same length, starting at the current template position.
                    var nextTemplateSubSeqs = state.NextTemplateSubSequence(nextSubSeqMsgFormat.Count);
                    var anySubSeqMatches = false;
                    var offset = 0;
                    foreach (var templateSubSeq in nextTemplateSubSeqs)
                    {
                        if (IsSimilarSubSequence(nextSubSeqMsgFormat, templateSubSeq))
                        {
                            anySubSeqMatches = true;
                            break;
                        }

                        offset++;
                    }

                    // A match at offset 0 falls through to the generic step below. The score then
                    // grows by the number of template tokens skipped.
                    if (anySubSeqMatches && offset > 0)
                    {
                        state.AdvanceToNextMsgFormatToken();
                        state.AdvanceToNextTemplateToken(offset);
                        state.Score += offset;
                        return true;
                    }
                }
            }

            // for logs that have format: "something" and template: "*id" we should check to see if this anchor is matched further ahead in the format
            state.TryAdvanceToTarget(state.PeekNextTemplateToken(), state.AdvanceToNextMsgFormatToken, state.PeekNextMsgFormatToken);

            state.Score++;
            state.AdvanceToNextMsgFormatToken();
            state.AdvanceToNextTemplateToken();

            return true;
        }

        return false;
    }

    private static bool FindSimilarityWhenMsgFormatTokenIsRegularText(RegularText msgFormatTextToken, Token templateToken, MatchingState state)
    {
        if (templateToken is RegularText templateTextToken)
        {
            // Message text is a prefix of the template text.
            if (templateTextToken.Text.StartsWith(msgFormatTextToken.Text)) // start of a token
            {
                // this covers messageFormat: searching for identifier "41", Template: searching for identifier "*"
                var nextFormatToken = state.PeekNextMsgFormatToken();
                var nextTemplateToken = state.PeekNextTemplateToken();
                // A following anchor is consumed here unless a wildcard comes next in the
                // template.
                if (nextFormatToken is LogFormattingAnchor && nextTemplateToken is not Wildcard)
                {
                    state.Score++;
                    state.AdvanceToNextMsgFormatToken();
                }

                if (state.PeekNextMsgFormatToken() is RegularText nextMsgFormatRegularText)
                {
                    // The template text may also cover the next message text, as its suffix.
                    if (templateTextToken.Text.EndsWith(nextMsgFormatRegularText.Text))
                    {
                        // this covers messageformat: Version: <value> | Region: <value> | Host: <value> | OS Family: Linux htt..., Template: Version: * | Region: * | Host: * | OS Family: * httprouter.Router
                        state.Score++;
                        state.AdvanceToNextMsgFormatToken();
                    }
                }

                state.Score++;
                state.AdvanceToNextMsgFormatToken();
                state.AdvanceToNextTemplateToken();
                return true;
            }
            else if (templateTextToken.Text.EndsWith(msgFormatTextToken.Text))
            {
                state.Score++;
                state.AdvanceToNextMsgFormatToken();
                state.AdvanceToNextTemplateToken();
                return true;
            }
        }
        else if (templateToken is Wildcard)
        {
            var nextFormatToken = state.PeekNextMsgFormatToken();
            var nextTemplateToken = state.PeekNextTemplateToken();

            // The wildcard takes this text only if the tokens after both positions are equal. Both
            // ends give null, so they count as equal too.
            if (nextFormatToken == nextTemplateToken)
            {
                state.Score++;
                state.AdvanceToNextMsgFormatToken();
                state.AdvanceToNextTemplateToken();
                return true;
            }
        }

        return false;
    }

    private static bool IsSimilarSubSequence(List<Token> formatSubSeqToMatch, List<Token> candidateTemplateSubSeq)
    {
        // Only windows of equal length are compared.
        if (formatSubSeqToMatch.Count != candidateTemplateSubSeq.Count)
        {
            return false;
        }

        for (var j = 0; j < formatSubSeqToMatch.Count; j++)
        {
            var formatToken = formatSubSeqToMatch[j];
            var templateToken = candidateTemplateSubSeq[j];

            if (templateToken == formatToken)
            {
                continue;
            }

            // The first message text may be the tail of the template text, and the last may be its
            // head. Every inner token must be equal.
            if (templateToken is RegularText templateTextToken && formatToken is RegularText formatTextToken &&
                ((j == 0 && templateTextToken.Text.EndsWith(formatTextToken.Text)) || (j == formatSubSeqToMatch.Count - 1 && templateTextToken.Text.StartsWith(formatTextToken.Text))))
            {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// 80% of the non-anchor tokens, rounded down. Example: 10 such tokens need a score of 8, and 4
    /// tokens need 3.
    /// </summary>
    private static int MinimumSimilarity(LogMessageTokens logMessageTokens)
    {
        return (int)Math.Floor(
            logMessageTokens.Tokens.Count(token => token is not LogFormattingAnchor) * 0.8);
    }

    // For Each Log Message Token <-> Log Message Template Token iteration,
    // keep track of state (i.e Matches between tokens, attempt to align the token lists)
    // followed by the helper methods to emulate Iterator<Pair> behavior
    private class MatchingState
    {
        /// <summary>
        /// Both indices only move forward. A scoring rule may advance one index past the end of its
        /// list.
        /// </summary>
        private readonly List<Token> _msgFormatTokens;
        private readonly List<Token> _templateTokens;
        private int _msgFormatTokensIdx;
        private int _templateTokensIdx;

        public MatchingState(List<Token> msgFormatTokens, List<Token> templateTokens)
        {
            _msgFormatTokens = msgFormatTokens;
            _templateTokens = templateTokens;
        }

        public int Score { get; set; }

        /// <summary>
        /// Stops as soon as either list is exhausted.
        /// </summary>
        public bool CanContinue()
        {
            return _msgFormatTokensIdx < _msgFormatTokens.Count && _templateTokensIdx < _templateTokens.Count;
        }

        public Token CurrentMsgFormatToken()
        {
            // ElementAtOrDefault gives null past the end, and the Peek methods do the same.
            return _msgFormatTokens.ElementAtOrDefault(_msgFormatTokensIdx);
        }

        public Token PeekNextMsgFormatToken()
        {
            return _msgFormatTokens.ElementAtOrDefault(_msgFormatTokensIdx + 1);
        }

        public Token CurrentTemplateToken()
        {
            return _templateTokens.ElementAtOrDefault(_templateTokensIdx);
        }

        public Token PeekNextTemplateToken()
        {
            return _templateTokens.ElementAtOrDefault(_templateTokensIdx + 1);
        }

        public void AdvanceToNextMsgFormatToken()
        {
            _msgFormatTokensIdx++;
        }

        public void AdvanceToNextTemplateToken()
        {
            AdvanceToNextTemplateToken(1);
        }

        public void AdvanceToNextTemplateToken(int advanceBy = 1)
        {
            _templateTokensIdx += advanceBy;
        }

        // returns the next subsequence of message format tokens until the predicate => true
        public List<Token> NextMsgFormatSubSequenceUntil(Func<Token, bool> untilPredicate)
        {
            var result = new List<Token>();
            for (var i = _msgFormatTokensIdx + 1; i < _msgFormatTokens.Count; i++)
            {
                var item = _msgFormatTokens[i];
                if (untilPredicate(item))
                {
                    break;
                }

                result.Add(item);
            }

            return result;
        }

        // nextSequence takes the next size of sequence of templateTokens and checks to see if the equivalent
        // of nextMsgFormatSubSequenceUntil
        public IEnumerable<List<Token>> NextTemplateSubSequence(int size)
        {
            return _templateTokens.Skip(_templateTokensIdx).Windowed(size);
        }

        // this method will check to see if we have a token that will eventually match a wildcard or another token in the
        // messsageformat or template
        public void TryAdvanceToTarget(Token target, Action nextTokenIdx, Func<Token> peekNextToken)
        {
            // typically this kind of token is too broad to test on, and leads to a lot of false positives
            // instead, we'll search for the next anchor
            if (target is Whitespace or RegularText)
            {
                // Each token skipped on the way to the target adds one point. If the target is
                // never found, the index stops at the last token.
                var nextToken = peekNextToken();
                while (nextToken != null)
                {
                    if (nextToken == target)
                    {
                        break;
                    }

                    nextTokenIdx();
                    Score++;
                    nextToken = peekNextToken();
                }
            }
            else if (target == null)
            {
                // this edge case only covers messageFormat: searching for identifier "16" <anchor> Template: searching for identifier <wildcard>
                var token = peekNextToken();
                // The target is null because the list has ended. Only the anchors that follow are
                // skipped, and they add no points.
                while (token is LogFormattingAnchor)
                {
                    nextTokenIdx();
                    token = peekNextToken();
                }
            }
        }

        public bool HasMessageFormatLeftOver()
        {
            // True while message tokens remain unconsumed. An index past the end gives false.
            return _msgFormatTokens.Count > _msgFormatTokensIdx;
        }
    }
}
