<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Oversigt</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <h1>Tømning af bundfældningstanke</h1>
    <p><a href="RoutePlanning.aspx">Ruteplanlægning</a></p>
    <p><a href="Login.aspx">Log på som en anden</a></p>
</body>
</html>
