<%@ WebService Language="C#" Class="VALLALIXScoreService" %>
