<%@ WebService Language="C#" Class="ListeTacheWF.TaskWF" %>
