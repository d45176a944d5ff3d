<%@ WebHandler Language="C#" Class="calendarSearch_handler" %>
