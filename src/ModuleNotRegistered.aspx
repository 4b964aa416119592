<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Modulet er ikke registreret</title><link rel="stylesheet" href="site.css" /></head>
<body>
    <h1>Modulet er ikke registreret</h1>
    <p>Modulet til tømning af bundfældningstanke er ikke registreret hos denne kommune.<br />Kontakt venligst kommunen.</p>
</body>
</html>
